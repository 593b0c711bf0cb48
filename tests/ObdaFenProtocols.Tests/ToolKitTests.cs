using System.IO;
using System.Xml;
using ObdaFen.Protocols.ToolKit;
using Xunit;

namespace ObdaFenProtocols.Tests
{
    public class ToolKitTests
    {
        [Fact]
        public void ReadsEveryChildOfADataItem()
        {
            const string xml = @"<DataItem Name=""Speed"" Address=""16"">
  <Integer Size=""16"" IsSigned=""false"" />
  <Units>rpm</Units>
  <Expression>1.25E-1 0</Expression>
  <Description>Engine speed</Description>
</DataItem>";
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreWhitespace = true }))
            {
                reader.MoveToContent();
                ToolKitDataItem item = ToolKitDataItem.ReadFromXml(reader);

                Assert.Equal("rpm", item.Units);
                Assert.Equal(0.125, item.Expression.Gain);
                Assert.Equal("Engine speed", item.Description);
            }
        }
    }
}
