/*
 * Supplies the smart-tag items for the panel in a designer. The Title item is offered only while
 * the title has no localization index, and the sharing item from the base class always follows.
 * The Title property converts between plain text and LocalizedString for that item.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Obtanix.ToolKit.Design;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    internal class BufferedEditingPanelActionList : DesignerActionListEx
    {
        private BufferedEditingPanel _bufferedEditingPanel;

        public BufferedEditingPanelActionList(IComponent component)
            : base(component)
        {
            // Null when the component is not a BufferedEditingPanel.
            _bufferedEditingPanel = component as BufferedEditingPanel;
        }

        public override DesignerActionItemCollection GetSortedActionItems()
        {
            string nameTitle = BindingHelper.Name( () => _bufferedEditingPanel.Title);

            var items = new DesignerActionItemCollection();

            // A title already tied to a localization index is not offered for free-text editing.
            if (String.IsNullOrEmpty(_bufferedEditingPanel.Title.LocalizationIndex))
            {
                items.Add(new DesignerActionPropertyItem(nameTitle, GetDisplayText(nameTitle), GetCategory(nameTitle), GetDescription(nameTitle)));
            }

            AddSharingItem(items);
            return items;
        }

        #region Properties

        public string Title
        {
            get { return _bufferedEditingPanel.Title.ToString(); }
            // The entered text is wrapped in a new LocalizedString and set through the base
            // class's SetProperty.
            set { SetProperty(() => _bufferedEditingPanel.Title, new LocalizedString(value)); }
        }

        #endregion Properties
    }
}
