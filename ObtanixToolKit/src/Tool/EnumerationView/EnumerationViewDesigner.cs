/*
 * Designer for the enumeration view. It turns off drag and drop on the designed component, offers
 * the shared basic action list, and cuts the property grid down to a fixed, ordered set. The set
 * is built from expressions over a throwaway view model, so property names are checked by the
 * compiler.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Shared;

namespace Obtanix.ToolKit.Tool.EnumerationView
{
    internal class EnumerationViewDesigner : ShareableControlDesigner
    {
        private DesignerActionListCollection _actionLists;
        private static string[] _propertyNames;

        /// <summary>
        /// The view model exists only so BindingHelper.Name can read property names from lambdas.
        /// It wraps a dummy descriptor for a read-only enumerated-integer parameter with no
        /// elements and has no service provider.
        /// </summary>
        static EnumerationViewDesigner()
        {
            // Hand code FULL property names. 
            var vm = new EnumerationViewViewModel(
                new EnumerationViewDescriptor(new ToolParameterName("dummy"), 
                new ParameterDescriptor("dummy", null, 0, AccessType.ReadOnly, false,
                    new EnumeratedIntegerDescriptor(new EnumerationDescriptor("Enumeration",
                        new EnumerationDescriptor.EnumerationElement[0])),
                    null, null, null
            )), null, true);

            // This order is the order shown in the property grid.
            _propertyNames = new[]
            {
                BindingHelper.Name(() => vm.Location),
                BindingHelper.Name(() => vm.Size),
                BindingHelper.Name(() => vm.Identifier),
                BindingHelper.Name(() => vm.ParameterName),
                BindingHelper.Name(() => vm.DeviceName),
                BindingHelper.Name(() => vm.UpdateContinuously),
                BindingHelper.Name(() => vm.IdentifierPosition),
                BindingHelper.Name(() => vm.Units),
                BindingHelper.Name(() => vm.Enumeration),
            };
        }

        public override void Initialize(System.ComponentModel.IComponent component)
        {
            base.Initialize(component);
            EnableDragDrop(false);
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            // From a Jira bug: reorder the properties to a suitable default

            var list = new List<string>(_propertyNames);
            
            // remove the properties but save them in an temporary array
            var propertyDescriptors = new System.ComponentModel.PropertyDescriptor[list.Count];
            // Only properties named in _propertyNames survive: their descriptors are taken out,
            // the dictionary is cleared, and they go back in list order, so any other property is
            // dropped from the grid.
            for (int i = 0; i < list.Count; i++)
            {
                propertyDescriptors[i] = (System.ComponentModel.PropertyDescriptor)properties[list[i]];
            }

            // empty the properties list
            properties.Clear();

            // re-insert everything in a new order
            for (int i = 0; i < list.Count; i++)
            {
                properties[list[i]] = propertyDescriptors[i];
            }

            base.PostFilterProperties(properties);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // The collection is created on first access and reused afterwards.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new BasicActionList(Component));
                }
                return _actionLists;
            }
        }
    }
}
