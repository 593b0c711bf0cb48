/*
 * Drop-down property editor that lets a user pick a page by Guid. It fills a list box with every
 * page from the PagesViewModel service, preselects the current page, shows the list through the
 * editor service and returns the chosen page's Guid. A click in the list closes the drop-down,
 * which ends the blocking DropDownControl call.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
	public class PageEditor : UITypeEditor
	{
		private IWindowsFormsEditorService _edSvc;
		/// <summary>
		/// One list box is reused across edits, and EditValue clears it before each fill.
		/// </summary>
		private ListBox _listBox = new ListBox();


		public PageEditor()
		{
			_listBox.Click += _listBox_Click;
		}


		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}


		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider != null)
			{
				_edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (_edSvc == null)
				{
					return value;
				}
				_listBox.Items.Clear();

				var pagesViewModel = (PagesViewModel)provider.GetService(typeof(PagesViewModel));
				var currentPage = pagesViewModel.GetPage((Guid)value);

				using (var enumerator = pagesViewModel.GetPageEnumerator())
				{
					while (enumerator.MoveNext())
					{
						_listBox.Items.Add(enumerator.Current);
					}
				}

				if (currentPage != null && _listBox.Items.Contains(currentPage))
				{
					_listBox.SelectedItem = currentPage;
				}
				_edSvc.DropDownControl(_listBox);

				// The original Guid is returned when nothing is selected or the current page is
				// still selected.
				if (_listBox.SelectedItem != null && _listBox.SelectedItem != currentPage)
				{
					value = ((Page)_listBox.SelectedItem).Guid;
				}


			}
			return value;
		}

		void _listBox_Click(object sender, EventArgs e)
		{
			_edSvc.CloseDropDown();
		}
	}
}
