using System;
using System.ComponentModel;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.NumericView;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Type description provider added to one component descriptor: it hands the property grid that
    /// descriptor's custom type descriptor, and the default description for other types.
    /// </summary>
    public class TypeDescriptorFactory : TypeDescriptionProvider
    {
        private readonly PagesViewModel _pagesViewModel;

        public TypeDescriptorFactory()
            : this(null)
        {
        }

        public TypeDescriptorFactory(PagesViewModel pagesViewModel)
            : base(TypeDescriptor.GetProvider(typeof(object)))
        {
            _pagesViewModel = pagesViewModel;
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            switch (instance)
            {
                case NavigationButtonDescriptor d: return new NavigationButtonTypeDescriptor(d, _pagesViewModel);
                case Page d: return new PageTypeDescriptor(d, _pagesViewModel);
                case BufferedEditingViewDescriptor d: return new BufferedEditingViewTypeDescriptor(d);
                case CheckBoxViewDescriptor d: return new CheckBoxViewDescriptorTypeDescriptor(d);
                case DateTimeViewDescriptor d: return new DateTimeViewDescriptorTypeDescriptor(d);
                case FunctionButtonDescriptor d: return new FunctionButtonTypeDescriptor(d);
                case LedViewDescriptor d: return new LedViewDescriptorTypeDescriptor(d);
                case MomentaryButtonDescriptor d: return new MomentaryButtonTypeDescriptor(d);
                case OfflineEditorButtonDescriptor d: return new OfflineEditorButtonTypeDescriptor(d);
                case ParameterGroupDescriptor d: return new ParameterGroupTypeDescriptor(d);
                case RoundGaugePanelDescriptor d: return new RoundGaugeTypeDescriptor(d);
                case RunButtonDescriptor d: return new RunButtonTypeDescriptor(d);
                case StaticImageDescriptor d: return new StaticImageTypeDescriptor(d);
                case StringViewDescriptor d: return new StringViewDescriptorTypeDescriptor(d);
                case EnumerationViewDescriptor d: return new EnumerationViewDescriptorTypeDescriptor(d);
                case NumericViewDescriptor d: return new NumericViewDescriptorTypeDescriptor(d);
                case Array1DDescriptor d: return new Array1DTypeDescriptor(d);
                default: return base.GetTypeDescriptor(objectType, instance);
            }
        }
    }
}
