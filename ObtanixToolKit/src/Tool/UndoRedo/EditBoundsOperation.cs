/*
 * Records a change to a control's bounds. Undo and Redo apply the old or new rectangle's location
 * and size to the descriptor, and ToString describes the change.
 */
using System.Drawing;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class EditBoundsOperation : IEditOperation<Rectangle>
    {
        private readonly IControlDescriptor _node;
        private readonly string _propertyName;
        private readonly Rectangle _oldValue;
        /// <summary>
        /// Not readonly: NewValue can replace it after construction, and Redo uses whatever value
        /// it holds at that time.
        /// </summary>
        private Rectangle _newValue;

        public EditBoundsOperation(IControlDescriptor node, string propertyName, Rectangle oldValue, Rectangle newValue)
        {
            _node = node;
            _propertyName = propertyName;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public Rectangle NewValue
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

        /// <summary>
        /// Only reported to callers; Undo and Redo do not use it.
        /// </summary>
        public string PropertyName
        {
            get { return _propertyName; }
        }

        public void Undo()
        {
            _node.Location = _oldValue.Location;
            _node.Size = _oldValue.Size;
        }

        public void Redo()
        {
            _node.Location = _newValue.Location;
            _node.Size = _newValue.Size;
        }

        /// <summary>
        /// Reports the first difference found, checking width, then height, then location. For
        /// example, old (0,0,100,50) and new (0,0,120,60) give "Change Width from 100 to 120",
        /// leaving out the height. Rectangles of equal size fall through to Location.
        /// </summary>
        public override string ToString()
        {
            string oldVal = null;
            string newVal = null;
            string propName = null;
            if (_oldValue.Width != _newValue.Width)
            {
                oldVal = _oldValue.Width.ToString();
                newVal = _newValue.Width.ToString();
                propName = "Width";
            }
            else if (_oldValue.Height != _newValue.Height)
            {
                oldVal = _oldValue.Height.ToString();
                newVal = _newValue.Height.ToString();
                propName = "Height";
            }
            else
            {
                oldVal = _oldValue.Location.ToString();
                newVal = _newValue.Location.ToString();
                propName = "Location";
            }

            return string.Format("Change {0} from {1} to {2}", propName, oldVal, newVal);
        }
    }
}
