using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    // The tool tree's nodes and the design tools use WPF types, which Mono cannot load, and Mono's own root designer
    // cannot initialize the page view's designer; this test takes the designer-to-tree path below them.
    public class DesignToolsTests
    {
        [Fact]
        public void ADesignedControlReachesTheToolSelectionAsAPathFromItsViewAndAControlOfNoViewHasNone()
        {
            ObtanixAutomation.Tests.Display.Ensure();
            var toolDocument = new ToolDocument(new NullSidDocument(new ApplicationIdentifier("5418-1234", "sdd.xml")));
            var view = toolDocument.OnlineViews[0];
            var page = new Page("Engine");
            view.AddChild(page);
            var component = new Node();
            var pageControl = new Control { Tag = page };
            var groupControl = new Control();
            var componentControl = new Control { Tag = component };
            pageControl.Controls.Add(groupControl);
            groupControl.Controls.Add(componentControl);

            var path = ToolKitToolExplorerPanelViewModel.SelectionPath(componentControl, toolDocument.AllViews);
            Assert.Equal(new Node[] { view, page, component }, path.ToArray());

            var selectionService = new ToolKitSelectionService(toolDocument, null, null, null);
            ICollection<Stack<Node>> added = null;
            selectionService.UserSelectionInDesignerChanged += (selected, removed) => added = selected;
            selectionService.SignalUserSelectionInDesignerChanged(new[] { path });
            Assert.Equal(new object[] { component }, selectionService.CurrentSelections);
            Assert.Equal(new Node[] { view, page, component }, added.Single().ToArray());

            Assert.Equal(new Node[] { view, page }, ToolKitToolExplorerPanelViewModel.SelectionPath(pageControl, toolDocument.AllViews).ToArray());
            Assert.Null(ToolKitToolExplorerPanelViewModel.SelectionPath(new Control { Tag = new Page("Elsewhere") }, toolDocument.AllViews));
            Assert.Null(ToolKitToolExplorerPanelViewModel.SelectionPath(new Control(), toolDocument.AllViews));
        }
    }
}
