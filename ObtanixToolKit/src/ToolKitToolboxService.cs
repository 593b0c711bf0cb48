using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
	/// <summary>
	/// The page designers' toolbox: holds the selected toolbox item and carries items in drag data under their type.
	/// </summary>
	public class ToolKitToolboxService : IToolboxService
	{
		private readonly List<ToolboxItem> _items = new List<ToolboxItem>();
		private ToolboxItem _selectedItem;

		public CategoryNameCollection CategoryNames
		{
			get { return new CategoryNameCollection(new string[0]); }
		}

		public string SelectedCategory { get; set; }

		public ToolboxItem GetSelectedToolboxItem()
		{
			return _selectedItem;
		}

		public ToolboxItem GetSelectedToolboxItem(IDesignerHost host)
		{
			return _selectedItem;
		}

		public void SetSelectedToolboxItem(ToolboxItem toolboxItem)
		{
			_selectedItem = toolboxItem;
		}

		/// <summary>
		/// A designer that made components from the selected item hands the pointer back.
		/// </summary>
		public void SelectedToolboxItemUsed()
		{
			_selectedItem = null;
		}

		public bool SetCursor()
		{
			if (_selectedItem == null)
				return false;
			Cursor.Current = Cursors.Cross;
			return true;
		}

		public object SerializeToolboxItem(ToolboxItem toolboxItem)
		{
			return new DataObject(toolboxItem);
		}

		public ToolboxItem DeserializeToolboxItem(object serializedObject)
		{
			var dataObject = serializedObject as IDataObject;
			return dataObject == null ? null : dataObject.GetData(typeof(ToolKitToolboxItem)) as ToolboxItem;
		}

		public ToolboxItem DeserializeToolboxItem(object serializedObject, IDesignerHost host)
		{
			return DeserializeToolboxItem(serializedObject);
		}

		public bool IsSupported(object serializedObject, IDesignerHost host)
		{
			return DeserializeToolboxItem(serializedObject) != null;
		}

		public bool IsSupported(object serializedObject, ICollection filterAttributes)
		{
			return DeserializeToolboxItem(serializedObject) != null;
		}

		public bool IsToolboxItem(object serializedObject)
		{
			return DeserializeToolboxItem(serializedObject) != null;
		}

		public bool IsToolboxItem(object serializedObject, IDesignerHost host)
		{
			return DeserializeToolboxItem(serializedObject) != null;
		}

		public void AddToolboxItem(ToolboxItem toolboxItem)
		{
			_items.Add(toolboxItem);
		}

		public void AddToolboxItem(ToolboxItem toolboxItem, string category)
		{
			_items.Add(toolboxItem);
		}

		public void AddLinkedToolboxItem(ToolboxItem toolboxItem, IDesignerHost host)
		{
			_items.Add(toolboxItem);
		}

		public void AddLinkedToolboxItem(ToolboxItem toolboxItem, string category, IDesignerHost host)
		{
			_items.Add(toolboxItem);
		}

		public void RemoveToolboxItem(ToolboxItem toolboxItem)
		{
			_items.Remove(toolboxItem);
		}

		public void RemoveToolboxItem(ToolboxItem toolboxItem, string category)
		{
			_items.Remove(toolboxItem);
		}

		public ToolboxItemCollection GetToolboxItems()
		{
			return new ToolboxItemCollection(_items.ToArray());
		}

		public ToolboxItemCollection GetToolboxItems(string category)
		{
			return GetToolboxItems();
		}

		public ToolboxItemCollection GetToolboxItems(IDesignerHost host)
		{
			return GetToolboxItems();
		}

		public ToolboxItemCollection GetToolboxItems(string category, IDesignerHost host)
		{
			return GetToolboxItems();
		}

		// The toolbox makes no items from other clipboard formats (the page designer registers one for ActiveX controls).
		public void AddCreator(ToolboxItemCreatorCallback creator, string format)
		{
		}

		public void AddCreator(ToolboxItemCreatorCallback creator, string format, IDesignerHost host)
		{
		}

		public void RemoveCreator(string format)
		{
		}

		public void RemoveCreator(string format, IDesignerHost host)
		{
		}

		public void Refresh()
		{
		}
	}
}
