using System;
using System.IO;
using System.Linq;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class ToolDocumentTests
    {
        // Only the properties at the head of the file are read back here: opening the whole graph under Mono
        // fails, as Mono's BinaryFormatter runs a view's deserialization constructor before those of its pages.
        private static ToolProperties SaveAndReadProperties(ToolDocument toolDocument, string toolName)
        {
            var stream = new MemoryStream();
            toolDocument.SaveTo("tool.wtool", stream);
            stream.Position = 0;
            return ToolDocument.GetToolProperties(toolName, stream);
        }

        [Fact]
        public void ASavedToolKeepsItsPropertiesAndIsNoLongerNewOrChanged()
        {
            var sid = new NullSidDocument(new ApplicationIdentifier("5418-1234", "sdd.xml"));
            var toolDocument = new ToolDocument(sid);
            toolDocument.ToolProperties.ToolName = new LocalizedString("Engine Tool");
            toolDocument.AddOnlineView();
            Assert.True(toolDocument.HasChanged);
            Assert.All(toolDocument.OnlineViews, view => Assert.Same(toolDocument.ToolHomePage, view.Pages.First()));

            Assert.Equal("Engine Tool", SaveAndReadProperties(toolDocument, "other").ToolName.ToString());
            Assert.False(toolDocument.HasChanged);
            Assert.False(toolDocument.IsNewTool);
            Assert.Equal("tool.wtool", toolDocument.FileName);
            Assert.Equal(new[] { sid.Specification }, toolDocument.AssociatedSidSpecifications);
        }

        [Fact]
        public void AToolWithoutANameTakesTheNameItIsReadUnderAndOtherFilesAreRefused()
        {
            var toolDocument = new ToolDocument(new NullSidDocument(new ApplicationIdentifier("5418-1234", "sdd.xml")));
            toolDocument.ToolProperties.ToolName = new LocalizedString(string.Empty);

            Assert.Equal("MyTool", SaveAndReadProperties(toolDocument, "MyTool").ToolName.ToString());

            var notATool = new MemoryStream();
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(notATool, "text");
            notATool.Position = 0;
            Assert.Throws<FormatException>(() => ToolDocument.GetToolProperties("x", notATool));
        }

        [Fact]
        public void TheLastOnlineViewAndTheLastDeviceCannotBeRemoved()
        {
            var toolDocument = new ToolDocument(new NullSidDocument(new ApplicationIdentifier("5418-1234", "sdd.xml")));
            var first = toolDocument.OnlineViews[0];
            Assert.False(toolDocument.CanRemoveOnlineViews(new[] { first }));

            var second = toolDocument.AddOnlineView();
            Assert.True(toolDocument.CanRemoveOnlineViews(new[] { second }));
            Assert.False(toolDocument.CanRemoveOnlineViews(new[] { first, second }));

            var firstDevice = first.DeviceApplications[0].Name;
            Assert.False(toolDocument.CanRemoveDevices(new[] { firstDevice }));
            var added = toolDocument.AddDevice(new NullSidDocument(new ApplicationIdentifier("5418-9999", "sdd.xml")));
            Assert.Equal(2, second.DeviceCount);
            Assert.True(toolDocument.CanRemoveDevices(new[] { added }));

            toolDocument.RemoveDevice(added);
            Assert.Equal(1, second.DeviceCount);
        }
    }
}
