/*
 * Read-only holder of one array read: a timestamp, an error message and the item array, with
 * ToString joining the items by comma and space.
 */
using System;
using System.Text;

namespace Obtanix.Automation
{
    public class ArrayValue : IValue
    {
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly IConvertible[] _values;

        public ArrayValue(DateTime timeStamp, string errorMessage, IConvertible[] values)
        {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _values = values;
        }

        public DateTime TimeStamp { get { return _timeStamp; } }
        public string ErrorMessage { get { return _errorMessage; } }
        public IConvertible[] Data { get { return _values; } }

        public override string ToString()
        {
            if (_values == null || _values.Length == 0) { return string.Empty; }

            StringBuilder sb = new StringBuilder();
            foreach (IConvertible value in _values)
            {
                if (value == null) { sb.Append(", "); continue; }
                sb.Append(value.ToString() + ", ");
            }
            // Drops the trailing separator; items 1, null, 3 build "1, , 3, " and return "1, , 3",
            // so a null item leaves an empty slot.
            return sb.ToString(0, sb.Length - 2);
        }
    }
}
