/*
 * Models one configurable column of an event-status list as a serializable graph node, holding
 * width, visibility and a localizable header for one attribute descriptor. Each view column
 * produced by the ViewColumn getter, or adopted through the ViewColumn constructor, is tagged with
 * this node and gets its own BindingCollection over Width, HeaderText and Visible, kept in a
 * dictionary keyed by column. That entry lives until the column raises Disposed or this node is
 * disposed. Property setters record an EditOperation with old and new values before signalling,
 * and GetObjectData writes the four fields the deserializing constructor reads back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.ListView;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    [Serializable]
    public class EventStatusColumn : Node, ILocalizable
    {
        /// <summary>
        /// Starting width for columns built from a descriptor alone; the ViewColumn constructor and
        /// deserialization overwrite it.
        /// </summary>
        public const Int32 AutoSizeWidthValue = -2;
        private readonly EventStatusDescriptor.AttributeDescriptor _attributeDescriptor;
        private Int32 _width = AutoSizeWidthValue;
        private Boolean _visible = true;
        private LocalizedString _headerText = new LocalizedString(String.Empty);
        /// <summary>
        /// One binding set per live view column; Dictionary.Add throws if the same column is
        /// registered twice.
        /// </summary>
        private readonly Dictionary<ViewColumn, BindingCollection> _bindings = new Dictionary<ViewColumn, BindingCollection>();

        public EventStatusColumn(ViewColumn column)
        {
            _width = column.Width;
            _visible = column.Visible;
            _headerText = new LocalizedString(column.HeaderText);
            _attributeDescriptor = column.Descriptor as EventStatusDescriptor.AttributeDescriptor;
            column.Tag = this;

            AddBindings(column);
        }

        public EventStatusColumn(EventStatusDescriptor.AttributeDescriptor attribute)
        {
            _headerText = new LocalizedString(attribute.Name);
            _attributeDescriptor = attribute;
        }

        protected EventStatusColumn(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The cast throws if the streaming context carries another kind of object; a null
            // context falls through to the LocalizedString branch below.
            var docContext = (DocumentSerializationContext)context.Context;

            _width = info.GetInt32("_width");
            _visible = info.GetBoolean("_visible");
            _attributeDescriptor = info.Get<EventStatusDescriptor.AttributeDescriptor>("_attributeDescriptor");
            // Documents of version 30 or lower stored the header as a plain string, which is
            // wrapped here; newer documents, or a missing document context, read a serialized
            // LocalizedString.
            if(docContext != null && docContext.Version <= 30)
            {
                _headerText = new LocalizedString(info.GetString("_headerText"));
            }
            else
            {
                _headerText = info.Get<LocalizedString>("_headerText");
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_width", _width);
            info.AddValue("_visible", _visible);
            info.AddValue("_headerText", _headerText);
            info.AddValue("_attributeDescriptor", _attributeDescriptor);
        }

        public override void Dispose()
        {
            // Each column's Disposed handler is detached first, because a column disposed later
            // would otherwise reach RemoveBindings and fail to find the key that Clear removes.
            foreach(var bindingPair in _bindings)
            {
                bindingPair.Key.Disposed -= Column_Disposed;
                bindingPair.Value.Dispose();
            }
            _bindings.Clear();

            base.Dispose();
        }

        public EventStatusDescriptor.AttributeDescriptor Descriptor
        {
            get { return _attributeDescriptor; }
        }

        public virtual String Name
        {
            get { return _attributeDescriptor.Name; }
        }

        public Int32 Width
        {
            get
            {
                return _width;
            }
            set
            {
                // The old value is captured before assignment so the operation carries both; there
                // is no equality check, so assigning the current value still records and signals
                // an edit.
                var operation = new EditOperation<Int32>(this, "Width", _width, value);
                _width = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString HeaderText
        {
            get { return _headerText; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "HeaderText", _headerText, value);
                _headerText = value;
                SignalPropertyChanged(operation);
            }
        }

        public Boolean Visible
        {
            get { return _visible; }
            set
            {
                var operation = new EditOperation<Boolean>(this, "Visible", _visible, value);
                _visible = value;
                SignalPropertyChanged(operation);
            }
        }

        public virtual ViewColumn ViewColumn
        {
            get
            {
                ViewColumn column;
                // Every read builds a new column and registers new bindings, so each read adds an
                // entry to _bindings that stays until that column is disposed.
                if(_attributeDescriptor.DataTypeDescriptor is FloatDescriptor)
                {
                    column = new FloatViewColumn(Name, _attributeDescriptor, new ValueExtractor());
                }
                else if(_attributeDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
                {
                    column = new StringViewColumn(Name, _attributeDescriptor, new ValueExtractor());
                }
                else if(_attributeDescriptor.DataTypeDescriptor is IntegerDescriptor)
                {
                    column = new IntegerViewColumn(Name, _attributeDescriptor, new ValueExtractor());
                }
                else if(_attributeDescriptor.DataTypeDescriptor is WgTimeDescriptor)
                {
                    column = new TimeViewColumn(Name, _attributeDescriptor, new ValueExtractor());
                }
                else
                {
                    column = new StringViewColumn(Name, _attributeDescriptor, new ValueExtractor());
                }
                column.HeaderText = _headerText;
                column.Width = _width;
                column.Visible = _visible;
                column.Tag = this;
                
                AddBindings(column);
                return column;
            }
        }

        protected virtual void AddBindings(ViewColumn column)
        {
            column.Disposed += Column_Disposed;
            _bindings.Add(column, new BindingCollection(this, column, "Width", "HeaderText", "Visible"));
        }

        private void RemoveBindings(ViewColumn column)
        {
            column.Disposed -= Column_Disposed;
            // Indexing throws KeyNotFoundException when the column has no entry, for example after
            // Dispose has cleared the dictionary.
            _bindings[column].Dispose();
            _bindings.Remove(column);
        }

        public virtual EventStatusColumn DeepClone()
        {
            // The copy keeps descriptor, width, visibility and header but starts with no
            // view-column bindings.
            return new EventStatusColumn(_attributeDescriptor) { _width = _width, _visible = _visible, _headerText = _headerText };
        }

        private void Column_Disposed(Object sender, EventArgs e)
        {
            RemoveBindings(sender as ViewColumn);
        }

        public virtual void AddLocalizationIndicesTo(ICollection<String> indices)
        {
            indices.Add(HeaderText.LocalizationIndex);
        }

        public virtual void AssignLocalizationIndices()
        {
            // Going through the HeaderText setter records the new index as an edit operation and
            // signals it like any other header change.
            HeaderText = new LocalizedString(HeaderText.DefaultText, LocalizationProvider.GetLocalizationIndex((String[])null, HeaderText.DefaultText));
        }

        public virtual void ClearLocalizationIndices()
        {
            // Keeps only the default text, discarding the index, again through the setter so the
            // change is recorded.
            HeaderText = new LocalizedString(HeaderText.DefaultText);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderEventStatusColumn(Name, HeaderText, Width, Visible);
        }
    }
}
