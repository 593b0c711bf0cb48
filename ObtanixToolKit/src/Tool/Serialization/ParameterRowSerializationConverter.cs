/*
 * Stands in during deserialization for parameter rows stored as text rows or enumeration rows, and
 * turns each into a current view descriptor. The serialization constructor picks a row
 * deserializer that reads the stored fields, and the OnDeserialized callback passes the document
 * context to it. The properties forward its values. CreateNewNode builds a NumericViewDescriptor
 * or EnumerationViewDescriptor from this object and caches it, and members that would make it a
 * live control throw NotSupportedException.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Serialization
{
    /// <summary>
    /// Serializable descriptor for Parameter Rows prior to ToolKit version 5.3
    /// </summary>
    [Serializable]
    public class ParameterRowSerializationConverter : Node, IControlDescriptor
    {
        /// <summary>
        /// Stays false unless the stored data supplies this entry.
        /// </summary>
        private readonly bool _isBooleanDataType;
        private readonly bool _isTextRow;
        private readonly IParameterRowDeserializer _paramRowDeserializer;
        /// <summary>
        /// Set by the first CreateNewNode call and reused afterwards.
        /// </summary>
        private Node _convertedNode;

        public ParameterRowSerializationConverter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var docSerializationContex = context.Context as DocumentSerializationContext;
            // TryGet's result, not the stored value, decides the row kind: when it returns true
            // the data is treated as a text row and the flag keeps the stored value.
            // context.Context is cast with as, so a context of another type hands null to the
            // deserializers.
            _isTextRow = info.TryGet("_isBooleanDataType", ref _isBooleanDataType);

            if (_isTextRow)
            {
                _paramRowDeserializer = new TextRowDeserializer(info, docSerializationContex);
            }
            else
            {
                _paramRowDeserializer = new EnumRowDeserializer(info, docSerializationContex, null);
            }
            
        }

        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            var docSerializationContex = context.Context as DocumentSerializationContext;
            if(_paramRowDeserializer != null)
            {
                _paramRowDeserializer.OnDeserialized(docSerializationContex);
            }
        }

        private Type ConvertToType
        {
            get
            {
                // Example: an enumeration row, or a text row with _isBooleanDataType true, becomes
                // an EnumerationViewDescriptor. A text row holding a non-boolean value becomes a
                // NumericViewDescriptor.
                if (!_isTextRow || _isBooleanDataType)
                {
                    return typeof(EnumerationViewDescriptor);
                }
                return typeof(NumericViewDescriptor);
            }
        }

        #region Properties

        public Rectangle Bounds
        {
            get { return _paramRowDeserializer.Bounds; }
        }

        public DataAccess.ToolParameterName ToolParameterName
        {
            get { return _paramRowDeserializer.ToolParameterName; }
        }

        public bool UpdateContinuously
        {
            get { return _paramRowDeserializer.UpdateContinuously; }
        }

        public bool IsUnitsSetBySid
        {
            get { return _paramRowDeserializer.IsUnitsSetBySid; }
        }

        public LocalizedString Identifier
        {
            get { return _paramRowDeserializer.Identifier; }
        }

        public LocalizedString Units
        {
            get { return _paramRowDeserializer.Units; }
        }

        public LocalizedEnumeration Enumeration
        {
            get { return _paramRowDeserializer.Enumeration; }
        }

        /// <summary>
        /// This and the text-row properties below cast the deserializer directly. Each is valid
        /// only for its own row kind and throws InvalidCastException for the other.
        /// </summary>
        public EnumerationRow.ControlType VisibleControlType
        {
            get { return ((EnumRowDeserializer)_paramRowDeserializer).VisibleControlType; }
        }

        public NumberFormat NumberFormat
        {
            get { return ((TextRowDeserializer)_paramRowDeserializer).NumberFormat; }
        }

        public bool IsBooleanDataType
        {
            get { return ((TextRowDeserializer)_paramRowDeserializer).IsBooleanDataType; }
        }

        /// <summary>
        /// Enumeration rows carry no tab index here and report 0.
        /// </summary>
        public int TabIndex
        {
            get
            {
                if(_paramRowDeserializer is TextRowDeserializer)
                {
                    return ((TextRowDeserializer)_paramRowDeserializer).TabIndex;
                }
                else
                {
                    return 0;
                }
            }
        }

        public uint SlowUpdateIncrement
        {
            get { return ((TextRowDeserializer)_paramRowDeserializer).SlowUpdateIncrement; }
        }

        public uint FastUpdateIncrement
        {
            get { return ((TextRowDeserializer)_paramRowDeserializer).FastUpdateIncrement; }
        }

        public uint? MaximumPercentageChange
        {
            get { return ((TextRowDeserializer)_paramRowDeserializer).MaximumPercentageChange; }
        }

        public bool IsReadOnly
        {
            get 
            {
                // An enumeration row counts as read-only when it was shown as a label; a text row
                // reports its stored flag.
                if (_paramRowDeserializer is EnumRowDeserializer)
                {
                    return ((EnumRowDeserializer)_paramRowDeserializer).VisibleControlType == EnumerationRow.ControlType.Label;
                }

                return ((TextRowDeserializer)_paramRowDeserializer).IsReadOnly;
            }
        }

        public bool AllowSlowIncrement
        {
            // Slow and fast increments are each allowed only when the stored up/down button
            // setting equals exactly that value.
            get { return ((TextRowDeserializer)_paramRowDeserializer).ShowUpDownButtons == SpinEditTextBox.ShowButtons.SmallInc; }
        }

        public bool AllowFastIncrement
        {
            get { return ((TextRowDeserializer)_paramRowDeserializer).ShowUpDownButtons == SpinEditTextBox.ShowButtons.LargeInc; }
        }
        #endregion

        #region IControlDescriptor Members

        public Node CreateNewNode(Node parent)
        {
            // Duplicate converted node retrieved from ToolDocument deserializer.
            if (_convertedNode != null)
            {
                // A row reached from a second parent gets the same node with the extra parent
                // added, so a shared row stays one node.
                _convertedNode.AddParent(parent);
                return _convertedNode;
            }

            if(ConvertToType == typeof(NumericViewDescriptor))
            {
                _convertedNode = new NumericViewDescriptor(this);
            }
            else
            {
                _convertedNode = new EnumerationViewDescriptor(this);
            }

            return _convertedNode;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // The converter is never shown as a control or copied; these members and the Location
            // and Size setters throw NotSupportedException.
            throw new NotSupportedException();
        }

        public IControlDescriptor DeepCopy()
        {
            throw new NotSupportedException();
        }

        public Point Location
        {
            get { return _paramRowDeserializer.Location; }
            set { throw new NotSupportedException(); }
        }

        public Size Size
        {
            get { return _paramRowDeserializer.Size; }
            set { throw new NotSupportedException(); }
        }
        #endregion
    }
}
