/*
 * A page node in the document tree that holds control descriptors as its children and has a
 * localized name and a GUID identity. It turns the node's child-added and child-removed events
 * into descriptor events. Name edits and other change operations go into the page's own
 * ChangeHistory, and several operations can be folded into one aggregate between
 * BeginAggregatingChangeOperations and EndAggregatingChangeOperations. Deserialization handles
 * older document versions: up to version 30 names are stored as plain strings, up to version 19 a
 * new GUID is made, and below version 29 children come from a separate list that
 * FixupOnDeserializationFinished attaches later. Search, export, copying and localization work
 * either goes through the children or through the name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Utility;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Page
    /// </summary>
    [Serializable]
    public class Page : Node, ISerializable, ISearchable, IContainerControlDescriptor, ILocalizable, IEquatable<Page>, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Non-null only for documents older than version 29; it holds their controls until
        /// FixupOnDeserializationFinished adds them as children.
        /// </summary>
        private ArrayList _deserializedControls;
        private LocalizedString _name;
        private Guid _guid;
        private Point _scrollPosition = Point.Empty;
        /// <summary>
        /// Each page keeps its own undo history; it is not written by GetObjectData.
        /// </summary>
        private readonly ChangeHistory _changeHistory = new ChangeHistory();
        /// <summary>
        /// Non-null only between BeginAggregatingChangeOperations and
        /// EndAggregatingChangeOperations.
        /// </summary>
        private AggregateOperation _aggregateOperation;
        #endregion

        public event Action<IControlDescriptor> DescriptorAdded;
        public event Action<IControlDescriptor> DescriptorRemoved;
        public event Action<Page> NameChanged;

        public Page(string name)
        {
            _name = new LocalizedString(name);
            _guid = Guid.NewGuid();

            // All three constructors attach these handlers, since the serialization constructor
            // does not chain to this one.
            ChildAdded += NodeChildAdded;
            ChildRemoved += NodeChildRemoved;
        }

        private Page(Page page, bool isDeepCopy)
        {
            // Copies always get a new GUID, so a copy never equals its source under Equals.
            _name = new LocalizedString(page._name);
            _guid = Guid.NewGuid();

            foreach (IControlDescriptor child in page.Children)
            {
                // A deep copy adds copies of the children; a shallow copy adds the same child
                // nodes.
                AddChild(isDeepCopy ? child.DeepCopy() as Node : child as Node);
            }

            // The handlers are attached only after the children are added, so copying raises no
            // DescriptorAdded events.
            ChildAdded += NodeChildAdded;
            ChildRemoved += NodeChildRemoved;
        }

        public Page DeepCopy()
        {
            return new Page(this, true);
        }

        public Node ShallowCopy()
        {
            return new Page(this, false);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the name and GUID are written here; scroll position and change history are not.
            base.GetObjectData(info, context);
            info.AddValue("_name", _name);
            info.AddValue("_guid", _guid);
        }

        protected Page(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DocumentSerializationContext documentSerializationContext = context.Context as DocumentSerializationContext;

            // With no DocumentSerializationContext the current format is assumed; versions up to
            // 30 stored the name as a plain string.
            if (documentSerializationContext == null || documentSerializationContext.Version > 30)
                _name = info.Get<LocalizedString>("_name");
            else 
                _name = new LocalizedString(info.GetString("_name"));

            // Versions up to 19 stored no GUID, so one is made up on load.
            if (documentSerializationContext == null || documentSerializationContext.Version > 19)
                _guid = info.Get<Guid>("_guid");
            else 
                _guid = Guid.NewGuid();

            if (documentSerializationContext != null && documentSerializationContext.Version < 29)
            {
                // The list is kept aside rather than added now; FixupOnDeserializationFinished
                // attaches it once deserialization has finished.
                _deserializedControls = info.Get<ArrayList>("_controls"); //see fixup methods
            }

            ChildAdded += NodeChildAdded;
            ChildRemoved += NodeChildRemoved;
        }

        public void FixupOnDeserializationFinished()
        {
            // The handlers are already attached at this point, so each restored control raises
            // DescriptorAdded. The list is then cleared, so a second call adds nothing.
            if (_deserializedControls != null)
            {
                foreach (Node control in _deserializedControls) 
                    AddChild(control);

                _deserializedControls = null;
            }
        }

        #region Properties

        public LocalizedString Name
        {
            get { return _name; }
            set
            {
                // An equal name or one that is blank or whitespace is silently ignored; otherwise
                // the edit operation captures old and new values before assignment, NameChanged
                // fires, and the operation is handed to SignalPropertyChanged.
                if (!_name.Equals(value) && !string.IsNullOrWhiteSpace(value.ToString()))
                {
                    EditOperation<LocalizedString> op = new EditOperation<LocalizedString>(this, "Name", _name, value);
                    _name = value;
                    if (NameChanged != null)
                    {
                        NameChanged(this);
                    }
                    SignalPropertyChanged(op);
                }
            }
        }

        public ChangeHistory ChangeHistory
        {
            get { return _changeHistory; }
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        public bool IsEmpty
        {
            get { return Children.Count == 0; }
        }

        public string DisplayName
        {
            get { return _name.ToString(); }
        }

        public Point ScrollPosition
        {
            get { return _scrollPosition; }
            set { _scrollPosition = value; }
        }

        #endregion

        public override string ToString()
        {
            return _name.ToString();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #region IContainerControlDescriptor
        public virtual bool CanParent(Node node)
        {
            // A page never holds another page, nor a node for which
            // IsParentedBy(ParameterGroupDescriptor) is true.
            return !node.IsParentedBy(typeof(ParameterGroupDescriptor)) && !(node is Page);
        }

        public virtual bool CanParent(string typeName)
        {
            // The type-name overload accepts every name.
            return true;
        }
        #endregion

        #region IEditableControlDescriptor Members

        public virtual bool CanInsertBefore
        {
            get { return true; }
        }

        public virtual bool CanShare
        {
            get { return true; }
        }
        #endregion

        public void Export(IParameterDocument paramDoc, IExportFormatter formatter)
        {
            var list = new List<IControlDescriptor>();

            foreach (IControlDescriptor controlDescriptor in Children)
            {
                // Children that are not IExportable are skipped.
                if (controlDescriptor is IExportable)
                    list.Add(controlDescriptor);
            }

            // Exportable controls are written in the order set by
            // ControlDescriptorLocationComparer, not in child order.
            list.Sort(new ControlDescriptorLocationComparer());

            foreach (var controlDescriptor in list)
            {
                var exportable = (IExportable)controlDescriptor;
                // Each child gets its own ParameterName with the page name as subordinate, so
                // exported names are scoped by the page name.
                var sidId = new Sid.Descriptors.ParameterName();
                sidId.AddSubordinate(this._name.ToString());
                exportable.Export(paramDoc, sidId, formatter, CultureInfo.CurrentCulture);
            }
        }

        #region IEquatable<Page> Members
        public override bool Equals(object other)
        {
            return (Equals(other as Page));
        }

        public bool Equals(Page otherPage)
        {
            // Pages are equal only when GUID, name, children and scroll position all match; null
            // gives false.
            return otherPage != null &&
                Guid.Equals(otherPage.Guid) &&
                Name.Equals(otherPage.Name) &&
                ControlsEquals(otherPage) &&
                ScrollPosition.Equals(otherPage.ScrollPosition);
        }

        private bool ControlsEquals(Page other)
        {
            return ChildrenEqual(other); 
        }
        #endregion

        #region IPropertyNodeObject
        public override bool ChildrenCanBeMoved
        {
            get { return true; }
        }
        #endregion

        #region IUndoRedoInterface

        /// <summary>
        /// Used to track undo.redo for property changes.
        /// </summary>
        /// <param name="changeOperation"></param>
        public override void AddChangeOperation(IChangeOperation changeOperation)
        {
            // Outside an aggregation each operation goes straight into the history; inside one it
            // is folded into the pending aggregate.
            if(_aggregateOperation == null)
            {
                _changeHistory.AddChangeOperation(changeOperation);
            }
            else
            {
                _aggregateOperation.Aggregate(changeOperation);
            }
        }

        public void BeginAggregatingChangeOperations(string aggregateName)
        {
            // A second Begin while one is open is ignored, and the first aggregate keeps its name.
            if(_aggregateOperation == null)
            {
                _aggregateOperation = new AggregateOperation(aggregateName);
            }
        }

        public void EndAggregatingChangeOperations()
        {
            // End without a matching Begin does nothing; otherwise the whole aggregate is added as
            // one history entry, even when it is empty.
            if(_aggregateOperation != null)
            {
                _changeHistory.AddChangeOperation(_aggregateOperation);
                _aggregateOperation = null;
            }
        }

        #endregion

        private void NodeChildAdded(Node child)
        {
            // Children that are not control descriptors raise no descriptor event.
            if(child is IControlDescriptor)
            {
                if(DescriptorAdded != null)
                {
                    DescriptorAdded((IControlDescriptor)child);
                }
            }
        }

        private void NodeChildRemoved(Node child)
        {
            if(child is IControlDescriptor)
            {
                if(DescriptorRemoved != null)
                {
                    DescriptorRemoved((IControlDescriptor)child);
                }
            }
        }

        #region ISearchable

        /// <summary>
        /// This passes the call on to each child that implements ISearchable. This implementation will not  
        /// contain a SearchResultItem which represents itself - it simply passes on the call to its children.
        /// </summary>
        /// <param name="searchExpression">The search expression.</param>
        /// <param name="options">Options that determine how the search is performed.</param>
        /// <param name="parameterDocument">The parameter document.</param>
        /// <returns>A list containing all found results.</returns>
        public List<SearchResultItem> SearchText(string searchExpression, System.Text.RegularExpressions.RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            var searchResults = new List<SearchResultItem>();
            foreach (var child in Children)
            {
                // Results are gathered in child order; children that are not ISearchable are
                // skipped.
                if(child is ISearchable)
                {
                    var results = ((ISearchable)child).SearchText(searchExpression, options, parameterDocument);
                    searchResults.AddRange(results);
                }
            }
            return searchResults;
        }
        #endregion

        #region ILocalizable
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Only the page name contributes an index; the children are not visited.
            indices.Add(Name.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Assigning through Name instead of _name means that, when the value differs, the
            // change is recorded as an edit operation and raises NameChanged.
            this.Name = new LocalizedString(_name.DefaultText,
                    LocalizationProvider.GetLocalizationIndex(null, _name.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Also goes through the Name setter, so clearing the index is recorded as an edit.
            this.Name = new LocalizedString(_name.DefaultText);
        }
        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            // A page is rendered by its name, GUID and sharing flag only.
            formatter.RenderPage(Name, Guid, IsShared);
        }
    }
}
