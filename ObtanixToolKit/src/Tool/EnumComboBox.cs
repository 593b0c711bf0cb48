/*
 * A drop-down-only, owner-drawn combo box that lists the elements of a LocalizedEnumeration and
 * adds a read-only mode beside Enabled. The ReadOnly and Enabled setters both go through
 * SetEnabledState, which disables the base control when either blocks input. OnDrawItem paints a
 * read-only box in normal text colour and shows the cached _text. While the list is closed, the
 * mouse wheel and navigation keys are swallowed, so the value changes only through the open list.
 * Value selects a matching item, or clears the selection and shows the value's text instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
	public class EnumComboBox : ComboBox
	{
		private LocalizedEnumeration _enumeration;
		private bool _readonly;
		/// <summary>
		/// Last text set through Text; OnDrawItem paints it when no item is selected or when
		/// read-only, so text that matches no item can still appear.
		/// </summary>
		private string _text;
		private bool _enabled;

		public EnumComboBox()
		{
			DropDownStyle = ComboBoxStyle.DropDownList;
			DrawMode = DrawMode.OwnerDrawFixed;
			_text = base.Text;
			_enabled = base.Enabled;
		}

		[DefaultValue(false)]
		public bool ReadOnly
		{
			get
			{
				return _readonly;
			}
			set
			{
				_readonly = value;
				SetEnabledState();
				Invalidate();
			}
		}

		public new bool Enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				SetEnabledState();
			}
		}

		private void SetEnabledState()
		{
			base.Enabled = _enabled && !_readonly;
			// The colour follows _enabled only, so a read-only box that is still enabled keeps the
			// window background.
			BackColor = _enabled ? SystemColors.Window : SystemColors.Control;
		}

		public override string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				base.Text = value;
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// Marking the wheel event handled stops scrolling from stepping through values while
			// the list is closed.
			if (!this.DroppedDown)
				((HandledMouseEventArgs)e).Handled = true;
		}

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            // With Alt held the keys pass through, so Alt+Down can still open the list.
            if (!this.DroppedDown && e.Modifiers != Keys.Alt)
            {
                if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Next || e.KeyCode == Keys.Up || e.KeyCode == Keys.Prior || e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
                    e.Handled = true;
            }
            base.OnKeyDown(e);
        }

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			Color fc = e.ForeColor,
				  bc = e.BackColor;

			if (_readonly)
			{
				e.DrawBackground();
				fc = SystemColors.WindowText;
			}
			else
			{
				if ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled)
				{
					fc = SystemColors.GrayText;
					bc = SystemColors.Control;
				}
				e.Graphics.FillRectangle(new SolidBrush(bc), e.Bounds);
			}

			string itemText;
			// A negative index is the edit area with nothing selected.
			if (e.Index < 0 && !_readonly)
				itemText = _text == null ? String.Empty : _text;
			else
				itemText = _readonly ? _text : Items[e.Index].ToString();

			int x = e.Bounds.X;
			double n;
            // Numeric text is right aligned: with bounds 0 to 136 and text measuring 30.4 pixels,
            // x = 136 - 30 = 106.
            if (double.TryParse(itemText, out n))
            {
                SizeF size = e.Graphics.MeasureString(itemText, Font, e.Bounds.Width);
                x = e.Bounds.Right - (int)Math.Floor(size.Width);
            }
            e.Graphics.DrawString(itemText, Font, new SolidBrush(fc), x, e.Bounds.Y + 1);
            base.OnDrawItem(e);
		}

		public object Value
		{
			get
			{
				if (SelectedItem == null)
					return null;
				return SelectedItem;
			}
			set
			{
				// A null value, or one not among the items, gives -1 and falls through to showing
				// its text.
				int index = (value == null ? -1 : Items.IndexOf(value));
				if (index >= 0)
					SelectedIndex = index;
				else
				{
					SelectedIndex = -1;
					Text = value == null ? String.Empty : value.ToString();
				}
			}
		}

		[Browsable(false)]
		public LocalizedEnumeration Enumeration
		{
			get { return _enumeration; }
			set
			{
				_enumeration = value;
				// Replacing the enumeration clears the items, so any current selection is lost.
				Items.Clear();
				if (_enumeration != null && _enumeration.Elements != null)
					Items.AddRange(_enumeration.Elements);
			}
		}
	}
}
