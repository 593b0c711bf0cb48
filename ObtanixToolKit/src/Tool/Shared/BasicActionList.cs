/*
 * Exposes a designer smart-tag action list for a WPF control hosted in an ElementHost, and
 * forwards every property read and write to the component found as the hosted element's
 * DataContext. GetSortedActionItems builds the panel entries from property names taken from that
 * component, and the property setters hand each change to the base class's SetProperty. The filter
 * and the device name pass straight through to the component's ICompatibleTypesFilterProvider
 * implementation, and the device name skips SetProperty.
 */
using System;
using System.Linq;
using System.ComponentModel.Design;
using System.Linq.Expressions;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool.Shared
{
    /// <summary>
    /// This class is not meant to be instantiated or derived from.  Implement within each class where partial required.  Needed for Reflector editor support for DeviceName.
    /// </summary>
    public class BasicActionList : DesignerActionListEx, ICompatibleTypesFilterProvider, IDeviceAssociate
    {
        /// <summary>
        /// The component behind the hosted control. It is set once in the constructor and read by
        /// every property.
        /// </summary>
        private IBasicComponent _component;

        public BasicActionList(System.ComponentModel.IComponent component) : base(component)
        {
            // The component must be an ElementHost whose Child is a FrameworkElement with an
            // IBasicComponent DataContext. Otherwise these casts throw InvalidCastException.
            ElementHost host = (ElementHost)component;
            _component = (IBasicComponent)((System.Windows.FrameworkElement)host.Child).DataContext;
        }

        /// <summary>
        /// The service that offers up the smart action list.  It provides editing support for properties in the component.
        /// </summary>
        /// <returns></returns>
        public override DesignerActionItemCollection GetSortedActionItems()
        {
            string actionName;
            DesignerActionItemCollection result = new DesignerActionItemCollection();
            // DesignerActionPropertyItem binds by member name, so each name taken here must match
            // a property declared on this list.
            actionName = BindingHelper.Name(() => _component.Identifier);
            // The Identifier entry appears only while its localization index is empty. Once an
            // index is assigned, the entry is left out.
            if (string.IsNullOrEmpty(_component.Identifier.LocalizationIndex))
                result.Add(new DesignerActionPropertyItem(actionName, GetDisplayText(actionName), GetCategory(actionName), GetDescription(actionName)));

            actionName = BindingHelper.Name(() => _component.ParameterName);
            result.Add(new DesignerActionPropertyItem(actionName, GetDisplayText(actionName), GetCategory(actionName), GetDescription(actionName)));

            actionName = BindingHelper.Name(() => _component.UpdateContinuously);
            result.Add(new DesignerActionPropertyItem(actionName, GetDisplayText(actionName), GetCategory(actionName), GetDescription(actionName)));

            // AddSharingItem runs after the property entries, so anything it adds follows them in
            // the list.
            AddSharingItem(result);
            return result;
        }

        public LocalizedString Identifier
        {
            get { return _component.Identifier; }
            set { SetProperty(() => _component.Identifier, value); }
        }

        /// <summary>
        /// The UITypeEditor attribute makes the designer use FilteredParameterDescriptorEditor to
        /// pick this value.
        /// </summary>
        [System.ComponentModel.Editor(typeof(FilteredParameterDescriptorEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public ParameterName ParameterName
        {
            get { return _component.ParameterName; }
            set { SetProperty(() => _component.ParameterName, value); }
        }

        public bool UpdateContinuously
        {
            get { return _component.UpdateContinuously; }
            set { SetProperty(() => _component.UpdateContinuously, value); }
        }

        public Func<Sid.IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            // This throws InvalidCastException if the component does not implement
            // ICompatibleTypesFilterProvider.
            get { return ((ICompatibleTypesFilterProvider)_component).CompatibleDescriptorFilter; }
        }

        public DeviceName DeviceName
        {
            get { return ((ICompatibleTypesFilterProvider)_component).DeviceName; }
            // The value is assigned directly, without going through SetProperty as the other
            // setters do.
            set { ((ICompatibleTypesFilterProvider)_component).DeviceName = value; }
        }
    }
}
