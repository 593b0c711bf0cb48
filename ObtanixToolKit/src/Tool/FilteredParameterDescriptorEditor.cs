/*
 * Property-grid drop-down editor that lets the user pick a parameter name from a searchable tree
 * of descriptors compatible with the object being edited. EditValue builds the tree view model
 * from the object's compatible-types filter, hosts the WPF view in an ElementHost and blocks in
 * DropDownControl. While it blocks, the selection handler stores the chosen name and closes the
 * drop-down, and EditValue then returns that name. The fields carry this shared state between the
 * two methods for one editing session.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    public class FilteredParameterDescriptorEditor : UITypeEditor
    {
        /// <summary>
        /// Kept in a field so that the selection handler can close the drop-down that EditValue
        /// opened.
        /// </summary>
        private IWindowsFormsEditorService _editorService;
        private SearchableParameterTreeViewModel _searchableParameterTreeViewModel;
        private ParameterName _selectedParameterName;
        private ElementHost _host;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without the editor service no drop-down can be shown, so the value is returned
            // unchanged.
            _editorService = (IWindowsFormsEditorService) provider.GetService(typeof (IWindowsFormsEditorService));
            if (_editorService == null)
            {
                return value;
            }

            // Only objects that supply a compatible-types filter, such as FunctionButton, can be
            // edited; any other object keeps its value.
            var descriptor = context.Instance as ICompatibleTypesFilterProvider;
            if (descriptor == null)
            {
                return value;
            }

            _searchableParameterTreeViewModel =
                new SearchableParameterTreeViewModel(CompatibleParameterDescriptorsProvider.GetCompatibleParameterDescriptors(descriptor, provider));

            // A new view model and subscription are created for each edit, so a handler never
            // outlives its own session.
            _searchableParameterTreeViewModel.SelectedItemChanged += ParameterTreeViewSelectedItemChanged;

            _host = new ElementHost(new SearchableParameterTreeView(), _searchableParameterTreeViewModel) {HandleEnterKeyPress = false};
            // Fixes the drop-down's client area at 200 by 250 pixels.
            _host.ClientSize = new System.Drawing.Size(200, 250);
            _selectedParameterName = null;
            // Blocks until CloseDropDown is called or the user dismisses the drop-down;
            // ParameterTreeViewSelectedItemChanged runs during this call.
            _editorService.DropDownControl(_host);

            // _selectedParameterName is cleared before each drop-down opens, so a dismissed
            // drop-down returns the original value.
            if (_selectedParameterName != null)
            {
                return _selectedParameterName;
            }

            return value;
        }

        private void ParameterTreeViewSelectedItemChanged()
        {
            // A selection change that leaves no descriptor selected is ignored and keeps the
            // drop-down open.
            if (_searchableParameterTreeViewModel.SelectedParameterDescriptor == null)
            {
                return;
            }

            if (_searchableParameterTreeViewModel != null)
            {
                // Unsubscribing makes the first real selection the only one taken, so later
                // selection changes while the drop-down closes cannot overwrite it.
                _searchableParameterTreeViewModel.SelectedItemChanged -= ParameterTreeViewSelectedItemChanged;
            }
            _selectedParameterName = _searchableParameterTreeViewModel.SelectedParameterDescriptor.Name;
            if (_editorService != null)
            {
                _editorService.CloseDropDown();
            }
        }
    }
}
