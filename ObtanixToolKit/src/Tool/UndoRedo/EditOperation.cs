/*
 * Generic undoable change of one named property on an object. Undo and Redo assign the old or new
 * value through reflection, and ToString shows both values.
 */
using System.Reflection;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class EditOperation<T> : IEditOperation<T>
    {
        private readonly object _descriptor;
        private readonly string _propertyName;
        private readonly T _oldValue;
        private T _newValue;

        public EditOperation(object descriptor, string propertyName, T oldValue, T newValue)
        {
            _descriptor = descriptor;
            _propertyName = propertyName;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public T NewValue
        {
            get
            {
                return _newValue;
            }
            set
            {
                _newValue = value;
            }
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public void Undo()
        {
            // The property is looked up by name on the object's runtime type at each call, so it
            // must be a public instance property that accepts T. The null argument means no
            // indexer arguments.
            _descriptor.GetType().GetProperty(_propertyName).SetValue(_descriptor, _oldValue, null);
        }

        public void Redo()
        {
            _descriptor.GetType().GetProperty(_propertyName).SetValue(_descriptor, _newValue, null);
        }

        public override string ToString()
        {
            // Values appear through their ToString; a null value prints as an empty string.
            return string.Format("Change {0} from {1} to {2}", _propertyName, _oldValue, _newValue);
        }
    }
}
