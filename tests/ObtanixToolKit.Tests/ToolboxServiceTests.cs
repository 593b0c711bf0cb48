using System.Windows.Forms;
using Obtanix.ToolKit.Tool;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class ToolboxServiceTests
    {
        [Fact]
        public void AToolboxItemIsCarriedInDragDataAsThePageDesignersReadItAndTheSelectedItemIsUsedOnce()
        {
            ObtanixAutomation.Tests.Display.Ensure();
            var toolbox = new ToolKitToolboxService();
            var item = new ToolKitToolboxItem(new IControlDescriptor[0], null, null, null);

            var data = (IDataObject)toolbox.SerializeToolboxItem(item);
            Assert.True(data.GetDataPresent(typeof(ToolKitToolboxItem)));
            Assert.Same(item, data.GetData(typeof(ToolKitToolboxItem)));
            Assert.Same(item, toolbox.DeserializeToolboxItem(data, null));
            Assert.True(toolbox.IsSupported(data, (System.ComponentModel.Design.IDesignerHost)null));
            Assert.Null(toolbox.DeserializeToolboxItem(new DataObject("text")));
            Assert.False(toolbox.IsToolboxItem(new DataObject("text")));

            toolbox.SetSelectedToolboxItem(item);
            Assert.Same(item, toolbox.GetSelectedToolboxItem(null));
            Assert.True(toolbox.SetCursor());
            toolbox.SelectedToolboxItemUsed();
            Assert.Null(toolbox.GetSelectedToolboxItem());
            Assert.False(toolbox.SetCursor());
        }
    }
}
