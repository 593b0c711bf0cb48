using System;
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.ListView
{
    /// <summary>
    /// A list view column bound to one event attribute; it extracts its cell text from an event record.
    /// Width (when resized), HeaderText and Visible raise XxxChanged and PropertyChanged so settings objects can bind to them.
    /// </summary>
    public class ViewColumn : ColumnHeader, INotifyPropertyChanged
    {
        private readonly string _columnName;
        private readonly IValueExtractor _valueExtractor;
        private IEventAttributeDescriptor _descriptor;
        private LocalizedString _headerText;
        private bool _visible = true;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler WidthChanged;
        public event EventHandler HeaderTextChanged;
        public event EventHandler VisibleChanged;

        public ViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor)
        {
            _columnName = columnName;
            _descriptor = descriptor;
            _valueExtractor = valueExtractor;
            HeaderText = new LocalizedString(columnName);
        }

        public string ColumnName
        {
            get { return _columnName; }
        }

        public IEventAttributeDescriptor Descriptor
        {
            get { return _descriptor; }
        }

        public LocalizedString HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                Text = value != null ? value.ToString() : String.Empty;
                Signal(HeaderTextChanged, "HeaderText");
            }
        }

        /// <summary>
        /// Raised by the list view when the user resizes the column.
        /// </summary>
        internal void SignalWidthChanged()
        {
            Signal(WidthChanged, "Width");
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                Signal(VisibleChanged, "Visible");
            }
        }

        /// <summary>
        /// The cell value of this column for one event, or null when the event data holds none.
        /// </summary>
        public virtual TextValue ExtractValue(IEventStatusParameter parameter, IStructure eventData)
        {
            return _valueExtractor.ExtractValue(parameter, eventData, _descriptor);
        }

        /// <summary>
        /// Takes the attribute of the same name from a new event status descriptor.
        /// </summary>
        public void DescriptorChanged(EventStatusDescriptor descriptor)
        {
            if (descriptor == null)
                return;
            foreach (EventStatusDescriptor.AttributeDescriptor attribute in descriptor.Attributes)
            {
                if (attribute.Name == _descriptor.Name)
                {
                    _descriptor = attribute;
                    return;
                }
            }
        }

        protected void Signal(EventHandler handler, string propertyName)
        {
            handler?.Invoke(this, EventArgs.Empty);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class StringViewColumn : ViewColumn
    {
        public StringViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor)
            : base(columnName, descriptor, valueExtractor)
        {
        }
    }

    public class IntegerViewColumn : ViewColumn
    {
        public IntegerViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor)
            : base(columnName, descriptor, valueExtractor)
        {
            TextAlign = HorizontalAlignment.Right;
        }
    }

    public class FloatViewColumn : ViewColumn
    {
        public FloatViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor)
            : base(columnName, descriptor, valueExtractor)
        {
            TextAlign = HorizontalAlignment.Right;
        }
    }

    public class TimeViewColumn : ViewColumn
    {
        public TimeViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor)
            : base(columnName, descriptor, valueExtractor)
        {
            TextAlign = HorizontalAlignment.Right;
        }
    }

    public class BooleanViewColumn : ViewColumn
    {
        public BooleanViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor)
            : base(columnName, descriptor, valueExtractor)
        {
            TextAlign = HorizontalAlignment.Center;
        }
    }

    /// <summary>
    /// A string column whose constant attribute text is replaced by its localized text per event.
    /// </summary>
    [TypeConverter(typeof(ConstantStringViewColumnConverter))]
    public class ConstantStringViewColumn : StringViewColumn
    {
        private LocalizedEventStatusConstantString _constantStrings;

        public event EventHandler ConstantStringsChanged;

        public ConstantStringViewColumn(string columnName, IEventAttributeDescriptor descriptor, IValueExtractor valueExtractor)
            : base(columnName, descriptor, valueExtractor)
        {
        }

        public LocalizedEventStatusConstantString ConstantStrings
        {
            get { return _constantStrings; }
            set
            {
                _constantStrings = value;
                Signal(ConstantStringsChanged, "ConstantStrings");
            }
        }

        public override TextValue ExtractValue(IEventStatusParameter parameter, IStructure eventData)
        {
            TextValue value = base.ExtractValue(parameter, eventData);
            if (_constantStrings == null || value == null)
                return value;
            return _constantStrings.GetLocalizedText(eventData.Value[0].AsInt(), value);
        }
    }

    /// <summary>
    /// Reads an attribute's value through the event status parameter.
    /// </summary>
    public class ValueExtractor : IValueExtractor
    {
        public TextValue ExtractValue(IEventStatusParameter param, IStructure eventStatusStructure, IEventAttributeDescriptor attribute)
        {
            return param.ExtractAttributeValue(eventStatusStructure, attribute);
        }
    }

    /// <summary>
    /// Reads one bit of a bit vector attribute as a Boolean.
    /// </summary>
    public class BitValueExtractor : IValueExtractor
    {
        private readonly int _bitPosition;

        public BitValueExtractor(int bitPosition)
        {
            _bitPosition = bitPosition;
        }

        public TextValue ExtractValue(IEventStatusParameter param, IStructure eventStatusStructure, IEventAttributeDescriptor attribute)
        {
            TextValue value = param.ExtractAttributeValue(eventStatusStructure, attribute);
            if (value == null)
                return null;
            return new TextValue((((value.AsULong() >> _bitPosition) & 1UL) != 0).ToString());
        }
    }
}
