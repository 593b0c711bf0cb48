/*
 * Text box that treats the Up and Down arrow keys as input keys, so they reach the control's own
 * key handling instead of moving focus. Its serialization members store and restore nothing.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.Runtime.Serialization;
    using System.Windows.Forms;

    [Serializable]
    internal class SpinTextBox : TextBox, ISerializable
    {
        public SpinTextBox()
        {
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Returning true claims the arrows for the control; every other key falls back to the
            // default TextBox rule.
            if (keyData == Keys.Up || keyData == Keys.Down)
            {
                return true;
            }

            return base.IsInputKey(keyData);
        }

        #region ISerializable Members
        protected SpinTextBox(SerializationInfo info, StreamingContext context)
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
        #endregion
    }
}
