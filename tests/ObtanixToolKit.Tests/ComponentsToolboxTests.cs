using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;
using ObtanixSettings.Tests;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    // The components panel and its templates are WPF; this takes its parameter tree's nodes to the toolbox items it selects.
    public class ComponentsToolboxTests
    {
        private static IEnumerable<TreeNode> Nodes(IEnumerable<TreeNode> nodes)
        {
            return nodes.SelectMany(node => new[] { node }.Concat(Nodes(node.Nodes)));
        }

        [Fact]
        public void AParameterNodeGivesTheToolboxItemOfItsDataTypesDefaultControlForItsDevice()
        {
            ObtanixAutomation.Tests.Display.Ensure();
            var sid = Sids.Build("5418-1234", Sids.Integer("Speed", 1, 0) +
                "<DataItem Name=\"Run\" Handle=\"2\" Access=\"ReadWrite\"><Boolean Size=\"8\"/><InitialValue>false</InitialValue></DataItem>");
            var toolDocument = new ToolDocument(sid);
            var view = toolDocument.OnlineViews[0];
            var device = view.DeviceApplications[0];
            var services = new ServiceContainer();
            var presentationFactory = new PresentationFactory(null);
            services.AddService(typeof(PresentationFactory), presentationFactory);
            var leaves = Nodes(new ParameterDescriptorTree(device.VisibleParameters)).OfType<ITreeNode>().ToDictionary(node => ((TreeNode)node).Name);

            var speed = leaves["Speed"].CreateDefaultToolboxItem(toolDocument, view, services);
            Assert.Equal(typeof(TextRowDescriptor).ToString(), speed.TypeName);
            Assert.True(speed.ContainsOnlyRows);
            var parameter = speed.ParameterDescriptors.Single();
            Assert.Same(device.Name, parameter.Key.DeviceName);
            Assert.Same(parameter.Value.Name, parameter.Key.ParameterName);
            Assert.Same(sid.ParameterDescriptors[parameter.Value.Name], parameter.Value);
            Assert.Same(view.DeviceApplications, speed.DescriptorProvider);

            // A node's other controls (gauges, charts, toggle buttons) build WPF parts, which Mono cannot load.
            Assert.Equal(typeof(CheckBoxViewDescriptor).ToString(), leaves["Run"].CreateDefaultToolboxItem(toolDocument, view, services).TypeName);
            Assert.Equal(2, leaves.Count);
        }
    }
}
