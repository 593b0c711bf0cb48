/*
 * Describes a composite control made of other control descriptors and builds it as a buffered
 * editing panel wrapping one untitled parameter group. CreateControl creates each child control in
 * design mode and requires it to be an IParameterGroupRow. It resets the row's identifier to a
 * plain localized string made from its default text, then adds the control to both the designer
 * host container and the group. The panel is then sized to the group and titled from the parameter
 * name. DeepCopy() copies each child descriptor, while the overload taking a control is not
 * supported.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;
using System.ComponentModel.Design;

namespace Obtanix.ToolKit.Tool.Structure
{
    public class StructureControlDescriptor : IControlDescriptor
    {
        private readonly ToolParameterName _name;
        private readonly IControlDescriptor[] _controlDescriptors;

        public event PropertyChangedEventHandler PropertyChanged;

        public StructureControlDescriptor(ToolParameterName name, IControlDescriptor[] controlDescriptors)
        {
            _name = name;
            _controlDescriptors = controlDescriptors;
        }

        #region IMutableElementDescriptor Members

        public void Dispose()
        {
        }

        public Point Location { get; set; }
        public Size Size { get; set; }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // The provider must supply an IDesignerHost, or the container calls below fail.
            IDesignerHost designerHost = (IDesignerHost)serviceProvider.GetService(typeof(IDesignerHost));

            // Panel, group and child controls are always created with design mode on, whatever
            // isInDesignMode holds.
            BufferedEditingPanel bufferedEditingPanel = (BufferedEditingPanel) new BufferedEditingViewDescriptor().CreateControl(true, serviceProvider, presentationFactory);

            var parameterGroup = (ParameterGroup.ParameterGroup) new ParameterGroupDescriptor().CreateControl(true, serviceProvider, presentationFactory);

            designerHost.Container.Add(parameterGroup);

            parameterGroup.Title = new Localize.LocalizedString(string.Empty);

            foreach (var fieldDescriptor in _controlDescriptors)
            {
                var control = fieldDescriptor.CreateControl(true, serviceProvider, presentationFactory);
                // Every child descriptor must produce a row control, or the cast throws
                // InvalidCastException.
                var parameterGroupRow = (IParameterGroupRow) control;
                // Rebuilding from DefaultText keeps the row's text but drops any localization
                // index.
                parameterGroupRow.Identifier = new Localize.LocalizedString(parameterGroupRow.Identifier.DefaultText);
                designerHost.Container.Add(control);
                parameterGroup.AddControl(control);
            }

            // Sized only after all rows have been added, so that the panel fits the filled group.
            bufferedEditingPanel.AddControlAndAutoSizeTo(parameterGroup);
            bufferedEditingPanel.Title = ApplicationProperties.Singleton.DefaultParameterIdentifier(_name);

            return bufferedEditingPanel;
        }

        public IControlDescriptor DeepCopy(Control control)
        {
            throw new NotSupportedException();
        }

        public IControlDescriptor DeepCopy()
        {
            // Each child descriptor is deep-copied, while the parameter name is passed on as it
            // is.
            var controls = _controlDescriptors.Select(cd => cd.DeepCopy()).ToList();

            return new StructureControlDescriptor(_name, controls.ToArray());
        }

        public void DeserializationFinished()
        {
        }

        #endregion
    }
}
