using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Binding = System.Windows.Data.Binding;
using Obtanix.Sid;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;
using static Obtanix.ToolKit.Design.ParameterTree.DelimitedNameTree;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// The ToolKit's components panel: the static components that need no parameter, and the selected
    /// device's parameters as a folder tree of parameter nodes.
    /// </summary>
    public class ToolKitComponentsPanelViewModel : ComponentsPanelViewModel
    {
        private ResourceDictionary _dataTemplates;

        public ToolKitComponentsPanelViewModel(ToolDocument toolDocument, IServiceProvider serviceProvider)
            : base(toolDocument, serviceProvider)
        {
        }

        protected override void InitializeComponents()
        {
            Components = new List<ComponentListItemViewModel>
            {
                new StaticComponentListItemViewModel("Label", "/ToolKit;component/Images/Label.png", () => new ToolLabelDescriptor()),
                new StaticComponentListItemViewModel("Image", "/ToolKit;component/Images/Image.png", () => new StaticImageDescriptor()),
                new StaticComponentListItemViewModel("Navigation Button", "/ToolKit;component/Images/NavigationButton.png", () => new NavigationButtonDescriptor()),
                new StaticComponentListItemViewModel("Run Button", "/ToolKit;component/Images/RunButton.png", () => new RunButtonDescriptor()),
                new StaticComponentListItemViewModel("Parameter Group", "/ToolKit;component/Images/GroupBox.png", () => new ParameterGroupDescriptor()),
                new StaticComponentListItemViewModel("Buffered Panel", "/ToolKit;component/Images/BufferedEditingPanel.png", () => new BufferedEditingViewDescriptor()),
            };
        }

        protected override IParameterTreeNodeFactory ComponentBuildingFolderTreeNodeFactory
        {
            get { return new FolderTreeNodeFactory(); }
        }

        protected override Func<IParameterDescriptor, IParameterTreeNodeFactory> CreateLeafFactoryDelegate()
        {
            return parameterDescriptor => new ParameterDescriptorTreeNodeFactory(parameterDescriptor);
        }

        /// <summary>The three templates the panel reads: a name beside its icon, for components, folders and parameters (a folder's nodes beneath it).</summary>
        protected override ResourceDictionary DataTemplatesDictionary
        {
            get
            {
                if (_dataTemplates == null)
                {
                    _dataTemplates = new ResourceDictionary();
                    _dataTemplates["StaticComponentTemplate"] = NameTemplate("ComponentName");
                    _dataTemplates["TreeViewBranchItemTemplate"] = NameTemplate("Name");
                    _dataTemplates["TreeViewLeafItemTemplate"] = NameTemplate("Name");
                }
                return _dataTemplates;
            }
        }

        private static DataTemplate NameTemplate(string namePath)
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding("ImageSource"));
            panel.AppendChild(image);
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(namePath));
            panel.AppendChild(text);
            return new HierarchicalDataTemplate { VisualTree = panel, ItemsSource = new Binding("Nodes") };
        }
    }

    /// <summary>A component that needs no parameter: its toolbox item places a new control of its descriptor.</summary>
    public class StaticComponentListItemViewModel : ComponentListItemViewModel, ITreeNode
    {
        private readonly Func<IControlDescriptor> _createControlDescriptor;

        public StaticComponentListItemViewModel(string componentName, string imageSource, Func<IControlDescriptor> createControlDescriptor)
            : base(componentName, imageSource)
        {
            _createControlDescriptor = createControlDescriptor;
        }

        public ToolKitToolboxItem CreateDefaultToolboxItem(ToolDocument toolDocument, ToolGraph.BaseView view, IServiceProvider serviceProvider)
        {
            return new ToolKitToolboxItem(new[] { _createControlDescriptor() }, null, null, (PresentationFactory)serviceProvider.GetService(typeof(PresentationFactory)));
        }

        public ToolKitToolboxItem[] CreateToolboxItems(ToolDocument toolDocument, ToolGraph.BaseView view, IServiceProvider serviceProvider)
        {
            return new[] { CreateDefaultToolboxItem(toolDocument, view, serviceProvider) };
        }
    }
}
