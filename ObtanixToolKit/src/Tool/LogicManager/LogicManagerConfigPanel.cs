// The panel that shows and edits one logic manager value (delays, operators, inputs).
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    public class LogicManagerConfigPanel : UserControl
    {
        private static readonly Color DifferenceColor = Color.FromArgb(255, 251, 233);

        private readonly TextBox _delayOnTextBox = new TextBox();
        private readonly TextBox _delayOffTextBox = new TextBox();
        private readonly Label _delayOnLabel = new Label();
        private readonly Label _delayOffLabel = new Label();
        private readonly Label _delayOnUnitsLabel = new Label();
        private readonly Label _delayOffUnitsLabel = new Label();
        private readonly LogicManagerComboBox[] _unaryComboBoxes = new LogicManagerComboBox[3];
        private readonly LogicManagerComboBox[] _inputComboBoxes = new LogicManagerComboBox[3];
        private readonly LogicManagerComboBox[] _binaryComboBoxes = new LogicManagerComboBox[2];
        private LogicManagerDescriptor _descriptor;
        private bool _readOnly;

        public LogicManagerConfigPanel()
        {
            Size = new Size(420, 190);
            for (int i = 0; i < 3; i++)
            {
                _unaryComboBoxes[i] = AddComboBox(8, 8 + 56 * i, 80, Enum.GetValues(typeof(LogicManagerValue.UnaryOperator)).Cast<object>().ToArray());
                _inputComboBoxes[i] = AddComboBox(96, 8 + 56 * i, 316, new object[0]);
                if (i < 2)
                    _binaryComboBoxes[i] = AddComboBox(96, 36 + 56 * i, 120, Enum.GetValues(typeof(LogicManagerValue.BinaryOperator)).Cast<object>().ToArray());
            }
            AddDelayRow(_delayOnLabel, _delayOnTextBox, _delayOnUnitsLabel, 140);
            AddDelayRow(_delayOffLabel, _delayOffTextBox, _delayOffUnitsLabel, 166);
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                _delayOnTextBox.ReadOnly = value;
                _delayOffTextBox.ReadOnly = value;
                foreach (var comboBox in AllComboBoxes())
                    comboBox.Enabled = !value;
            }
        }

        /// <summary>
        /// The edited value, in the element order of LogicManagerValue; inputs are given by name.
        /// </summary>
        public LogicManagerValue Value
        {
            get
            {
                var elements = new[]
                {
                    new TextValue(_delayOnTextBox.Text.Trim()),
                    new TextValue(_delayOffTextBox.Text.Trim()),
                    OperatorText(_unaryComboBoxes[0]),
                    OperatorText(_binaryComboBoxes[0]),
                    OperatorText(_unaryComboBoxes[1]),
                    OperatorText(_binaryComboBoxes[1]),
                    OperatorText(_unaryComboBoxes[2]),
                    InputText(_inputComboBoxes[0]),
                    InputText(_inputComboBoxes[1]),
                    InputText(_inputComboBoxes[2])
                };
                return new LogicManagerValue(new TextValue(elements), _descriptor);
            }
        }

        /// <summary>
        /// Fills the lists from the parameter's descriptor (or the given input enumerations) and
        /// selects the parameter's current value.
        /// </summary>
        public void ConfigureValueDisplay(ILogicManagerParameter parameter, LocalizedEnumeration[] inputEnumerations)
        {
            _descriptor = parameter.Descriptor;
            for (int i = 0; i < 3; i++)
            {
                LocalizedEnumeration enumeration = inputEnumerations != null && inputEnumerations[i] != null
                    ? inputEnumerations[i]
                    : LocalizedEnumeration.Get(_descriptor.InputEnumerations[i]);
                _inputComboBoxes[i].Items.Clear();
                _inputComboBoxes[i].Items.AddRange(enumeration.Elements.Cast<object>().ToArray());
            }
            if (parameter.IsValued && !parameter.IsReadRestricted)
                ShowValue(parameter.Value);
        }

        public void ConfigureDelayOnOffText(string delayOnText, string delayOffText, string delayOnUnits, string delayOffUnits)
        {
            _delayOnLabel.Text = delayOnText;
            _delayOffLabel.Text = delayOffText;
            _delayOnUnitsLabel.Text = delayOnUnits;
            _delayOffUnitsLabel.Text = delayOffUnits;
        }

        /// <summary>
        /// Marks each field whose value differs from the other parameter's.
        /// </summary>
        public void HighlightDifferences(ILogicManagerParameter other)
        {
            TextValue mine = Value.TextValue;
            TextValue theirs = other != null && other.IsValued ? other.Value.TextValue : null;
            Control[] fields =
            {
                _delayOnTextBox, _delayOffTextBox, _unaryComboBoxes[0], _binaryComboBoxes[0], _unaryComboBoxes[1],
                _binaryComboBoxes[1], _unaryComboBoxes[2], _inputComboBoxes[0], _inputComboBoxes[1], _inputComboBoxes[2]
            };
            for (int i = 0; i < fields.Length; i++)
            {
                bool differs = theirs == null || !SameElement(i, mine[i], theirs[i]);
                fields[i].BackColor = differs ? DifferenceColor : SystemColors.Window;
                var comboBox = fields[i] as LogicManagerComboBox;
                if (comboBox != null)
                {
                    comboBox.AutoColorScheme = !differs;
                    comboBox.DisabledColor = differs ? DifferenceColor : SystemColors.Control;
                }
            }
        }

        private bool SameElement(int index, TextValue first, TextValue second)
        {
            if (index >= 7)
            {
                var enumeration = _descriptor.InputEnumerations[index - 7];
                return enumeration.GetValue(first) == enumeration.GetValue(second);
            }
            return first.AsString().Trim() == second.AsString().Trim();
        }

        private void ShowValue(LogicManagerValue value)
        {
            TextValue text = value.TextValue;
            _delayOnTextBox.Text = text[0].AsString();
            _delayOffTextBox.Text = text[1].AsString();
            for (int i = 0; i < 3; i++)
            {
                _unaryComboBoxes[i].SelectedItem = (LogicManagerValue.UnaryOperator)text[2 + 2 * i].AsInt();
                if (i < 2)
                    _binaryComboBoxes[i].SelectedItem = (LogicManagerValue.BinaryOperator)text[3 + 2 * i].AsInt();
                int input = _descriptor.InputEnumerations[i].GetValue(text[7 + i]);
                _inputComboBoxes[i].SelectedItem = _inputComboBoxes[i].Items.Cast<LocalizedEnumeration.Element>()
                    .FirstOrDefault(element => element.NonLocalizedElement.Value == input);
            }
        }

        private static TextValue OperatorText(ComboBox comboBox)
        {
            return new TextValue(comboBox.SelectedItem == null ? "0" : ((int)comboBox.SelectedItem).ToString());
        }

        private static TextValue InputText(ComboBox comboBox)
        {
            var element = comboBox.SelectedItem as LocalizedEnumeration.Element;
            return new TextValue(element == null ? string.Empty : element.DefaultText);
        }

        private LogicManagerComboBox AddComboBox(int x, int y, int width, object[] items)
        {
            var comboBox = new LogicManagerComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(x, y),
                Width = width
            };
            comboBox.Items.AddRange(items);
            Controls.Add(comboBox);
            return comboBox;
        }

        private void AddDelayRow(Label label, TextBox textBox, Label unitsLabel, int y)
        {
            label.SetBounds(8, y, 120, 20);
            textBox.SetBounds(132, y, 80, 20);
            textBox.TextAlign = HorizontalAlignment.Right;
            unitsLabel.SetBounds(220, y, 60, 20);
            Controls.AddRange(new Control[] { label, textBox, unitsLabel });
        }

        private ComboBox[] AllComboBoxes()
        {
            return _unaryComboBoxes.Concat(_inputComboBoxes).Concat(_binaryComboBoxes).ToArray<ComboBox>();
        }
    }
}
