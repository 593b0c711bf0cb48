namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Obtanix.DataAccess;
    using Obtanix.DataAccess.Serialization;
    using Obtanix.Localize;
    using Obtanix.Sid.Descriptors;
    using Obtanix.ToolKit.Schematic;
    using Obtanix.ToolKit.Search;
    using Obtanix.ToolKit.Tool.NumericView;
    using Obtanix.ToolKit.Tool.ParameterGroup;
    using Obtanix.ToolKit.Tool.Serialization;
    using Obtanix.ToolKit.Tool.UndoRedo;
    using Obtanix.ToolKit.ToolGraph;
    using Obtanix.Utility;

    /// <summary>
    /// Instances of <see cref="ParameterGroupDescriptor"/> define parameter groups of a <see cref="IToolDescriptor"/> object.
    /// </summary>
    [Serializable]
    public class ParameterGroupDescriptor : Node, IControlDescriptor, IExportable, IContainerControlDescriptor, ISearchable, ILocalizable
    {
        bool _showRightSeparator;
        LocalizedString _title;
        IServiceProvider _serviceProvider;
        PresentationFactory _presentationFactory;
        Rectangle _bounds = new Rectangle(DefaultBounds.Location, DefaultBounds.Size);

        /// <summary>
        /// Returns the default bounds of a <see cref="ParameterGroupDescriptor"/>.
        /// </summary>
        public static Rectangle DefaultBounds = new Rectangle(0, 0, 300, 50);

        readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        ParameterGroupDescriptor(ParameterGroupDescriptor descriptor, bool isDeepCopy)
        {
            // Rectangle is a value type, so the copy gets its own bounds. The title is also copied
            // into a new LocalizedString.
            _bounds = descriptor._bounds;
            _title = new LocalizedString(descriptor._title);
            _showRightSeparator = descriptor._showRightSeparator;

            foreach (IControlDescriptor child in descriptor.Children)
            {
                // For a shallow copy, the same child instances are added to the new group.
                AddChild(isDeepCopy ? child.DeepCopy() as Node : child as Node);
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="ParameterGroupDescriptor"/>.
        /// </summary>
        public ParameterGroupDescriptor()
        {
            // New groups start with this placeholder title and no localization index.
            _title = new LocalizedString("Add Title Here");
        }

        /// <summary>
        /// Deserialization constructor for <see cref="ParameterGroupDescriptor"/>
        /// </summary>
        /// <param name="info">serialization info passed in by formatter</param>
        /// <param name="context">serialization streaming context passed in by formatter</param>
        protected ParameterGroupDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var serializationContext =
                context.Context as
                    DocumentSerializationContext; //will be null if the context does not contain the doc so it can not be a version 1
            // Files up to version 30 stored the title as a plain string; later files, or a stream
            // with no document context, store a LocalizedString.
            if (serializationContext == null || serializationContext.Version > 30)
                _title = info.Get<LocalizedString>("_title");
            else
            {
                // Convert legacy title to LocalizedString
                _title = new LocalizedString(info.GetString("_title"));
            }

            _showRightSeparator = info.GetBoolean("_showRightSeparator");
            // Size and Location are stored as separate entries, matching GetObjectData.
            _bounds.Size = info.Get<Size>("Size");
            _bounds.Location = info.Get<Point>("Location");

            // Without a document context the version is unknown, so no row upgrade runs and no
            // post-load pass is registered.
            if (serializationContext != null)
            {
                // Upgrade legacy parameter group rows
                if (serializationContext.Version < 29)
                {
                    // Files older than version 29 kept rows as numbered "Row0", "Row1", ...
                    // entries rather than as children. A stored RowCount of zero yields no rows.
                    var rowCount = info.Get<int>("RowCount");
                    var legacyRows = new List<IControlDescriptor>();
                    for (var i = 0; i < rowCount; i++)
                    {
                        var control = (IControlDescriptor) info.GetValue("Row" + i, typeof(IControlDescriptor));
                        legacyRows.Add(control);
                    }

                    // The rows are added only once the whole document has finished loading, not
                    // while this constructor runs.
                    serializationContext.DeserializationFinished += ctx =>
                    {
                        foreach (Node node in legacyRows)
                        {
                            AddChild(node);
                        }
                    };
                }

                // This handler is registered after the legacy-row handler, so it sees the upgraded
                // rows, assuming handlers run in the order they were added.
                serializationContext.DeserializationFinished += Deserialized;
            }
        }

        /// <summary>
        /// Runs once the whole document has loaded. It swaps conversion placeholders for real rows,
        /// then reorders the children by their vertical position.
        /// </summary>
        void Deserialized(DocumentSerializationContext context)
        {
            if (!context.ShouldConvertComponents)
            {
                // NOTE: If we chose not convert components, then we should not replace anything in ParameterGroups.
                return;
            }

            // Each replacement goes into the same index it came from, so the loop index stays
            // valid and no child is skipped.
            for (var i = 0; i < Children.Count; i++)
            {
                var node = Children[i];

                var converter = node as ParameterRowSerializationConverter;
                if (converter != null)
                {
                    // Create new control.
                    var controlDescriptor = converter.CreateNewNode(this);
                    RemoveChildAt(i);
                    InsertChild(controlDescriptor, i);
                }
            }

            // Sort the children by their y-position. This guarantees that the children are in the correct order when
            // they are used to place controls in a parameter group.
            var children = new List<Node>(Children);
            // Compares Location.Y only, so rows with equal Y have no guaranteed order between
            // them. Every child must be an IControlDescriptor here or the cast throws.
            children.Sort((a, b) => ((IControlDescriptor) a).Location.Y.CompareTo(((IControlDescriptor) b).Location.Y));
            // The sorted rows are written back through the Children collection itself, not through
            // AddChild or InsertChild.
            Children.Clear();
            foreach (var child in children)
            {
                Children.Add(child);
            }
        }

        /// <summary>
        /// Populates the serialization info for <see cref="ParameterGroupDescriptor"/>
        /// </summary>
        /// <param name="info">serialization info to be used by formatter</param>
        /// <param name="context">Serialization streaming context to be used by formatter</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_showRightSeparator", _showRightSeparator);
            info.AddValue("_title", _title);
            info.AddValue("Size", _bounds.Size);
            info.AddValue("Location", _bounds.Location);
        }


        /// <summary>
        /// Removes the node from its Owner and Schematic (if any).  Disposes of the node.  Children that do not have multiple references are also removed and disposed.
        /// </summary>
        public override void Dispose()
        {
            // Unhooks the Disposed handler before disposing each binding, so disposing a control
            // later does not call back into this disposed descriptor.
            foreach (var kvp in _bindings)
            {
                kvp.Key.Disposed -= ParameterGroup_Disposed;
                kvp.Value.Dispose();
            }

            _bindings.Clear();

            base.Dispose();
        }

        /// <summary>
        /// Returns or sets the title of the parameter group.
        /// </summary>
        public LocalizedString Title
        {
            get { return _title; }
            set
            {
                // The undo operation records the old title before the field is overwritten.
                var op = new EditOperation<LocalizedString>(this, "Title", _title, value);
                _title = value;
                SignalPropertyChanged(op);
            }
        }

        #region IControlDescriptor Members

        /// <summary>
        /// Returns or sets the location of the control.
        /// </summary>
        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // Setting an unchanged value records no undo step and raises no change.
                if (_bounds.Location.Equals(value))
                {
                    return;
                }
                // The undo operation holds the whole old and new bounds, so undo restores location
                // and size together.
                var op = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(op);
            }
        }

        /// <summary>
        /// Returns or sets the size of the control.
        /// </summary>
        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                if (_bounds.Size.Equals(value))
                {
                    return;
                }
                // Only the size changes here; the location stays the same.
                var op = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(op);
            }
        }

        /// <summary>
        /// If <see langword="true"/>, a vertical separator is drawn at the right edge of the control.
        /// </summary>
        public bool ShowRightSeparator
        {
            get { return _showRightSeparator; }
            set
            {
                var op = new EditOperation<bool>(this, "ShowRightSeparator", _showRightSeparator, value);
                _showRightSeparator = value;
                SignalPropertyChanged(op);
            }
        }

        /// <summary>
        /// Creates a deep, independent copy of the control descriptor.
        /// </summary>
        /// <returns>A copy of the control.</returns>
        public IControlDescriptor DeepCopy()
        {
            return new ParameterGroupDescriptor(this, true);
        }

        /// <summary>
        /// Creates a deep, independent copy of the control descriptor.
        /// </summary>
        /// <returns>A copy of the control.</returns>
        public IControlDescriptor DeepCopy(Control control)
        {
            var copy = new ParameterGroupDescriptor(this, true);
            // A bound on-screen group is moved over to the copy: this descriptor stops following
            // it and the copy starts.
            if (_bindings.ContainsKey(control))
            {
                var group = control as ParameterGroup.ParameterGroup;
                RemoveBindings(group);
                copy._serviceProvider = _serviceProvider;
                copy._presentationFactory = _presentationFactory;
                group.Tag = copy;
                group.Clear();
                copy.AddRows(group, true);
                copy.AddBindings(group);
            }
            return copy;
        }

        /// <summary>
        /// Called when enabling a widget.
        /// </summary>
        /// <returns></returns>
        public Node ShallowCopy()
        {
            return new ParameterGroupDescriptor(this, false);
        }

        /// <summary>
        /// Creates the UI representation of the control (the "PresentationModel"). 
        /// </summary>
        /// <returns>UI representation of the control.</returns>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider,
            PresentationFactory presentationFactory)
        {
            // The service provider and factory are kept because rows are rebuilt later, when
            // another open group adds or removes a row. They are replaced on every call.
            _serviceProvider = serviceProvider;
            _presentationFactory = presentationFactory;

            var result = new ParameterGroup.ParameterGroup(this);
            // Row handlers find their descriptor through the Tag, so each built control must carry
            // its descriptor there.
            result.Tag = this;
            result.Title = _title;
            result.ShowRightSeparator = _showRightSeparator;
            result.Bounds = _bounds;
            AddRows(result, isInDesignMode);

            // Only design-mode panels are bound, so only they send edits back here and are kept in
            // step.
            if (isInDesignMode)
            {
                AddBindings(result);
            }

            return result;
        }

        #endregion

        #region IExportable Members

        /// <summary>
        /// Exports the CAN messages defined by the instance to a parameter document.
        /// </summary>
        /// <param name="paramDoc">Define document to hold the exported SID objects.</param>
        /// <param name="hierarchicalName">Name of the parameter's group or list (if any), only considering those 
        /// groups and lists contained in the define document.</param>
        /// <param name="formatter">Define formatter to use when formatting text.</param>
        /// <param name="cultureInfo"><see cref="CultureInfo"/> definition for a specific locale (language)</param>
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter,
            System.Globalization.CultureInfo cultureInfo)
        {
            var exportableRows = new List<IControlDescriptor>();
            foreach (IControlDescriptor descriptor in Children)
            {
                if (descriptor is IExportable)
                    exportableRows.Add(descriptor);
            }
            // Rows are exported in on-screen order. Only children that implement IExportable are
            // exported.
            exportableRows.Sort(new ControlDescriptorLocationComparer());
            foreach (var row in exportableRows)
            {
                ((IExportable)row).Export(paramDoc, new ParameterName(hierarchicalName, Title.ToString()), formatter,
                    cultureInfo);
            }
        }

        #endregion

        void AddBindings(ParameterGroup.ParameterGroup parameterGroup)
        {
            parameterGroup.RowAdded += ParameterGroup_RowAdded;
            parameterGroup.RowRemoved += ParameterGroup_RowRemoved;
            parameterGroup.Disposed += ParameterGroup_Disposed;

            // Dictionary.Add throws if the same panel is bound twice.
            _bindings.Add(parameterGroup,
                new BindingCollection(this, parameterGroup, "Title", "Location", "Size", "ShowRightSeparator"));
        }

        void RemoveBindings(ParameterGroup.ParameterGroup parameterGroup)
        {
            parameterGroup.RowAdded -= ParameterGroup_RowAdded;
            parameterGroup.RowRemoved -= ParameterGroup_RowRemoved;
            parameterGroup.Disposed -= ParameterGroup_Disposed;

            // The indexer throws if the panel was never bound.
            _bindings[parameterGroup].Dispose();
            _bindings.Remove(parameterGroup);
        }

        /// <summary>
        /// Determines if a child node can be added.
        /// </summary>
        /// <param name="child">The node.</param>
        /// <param name="index">The index at which the child would be inserted.</param>
        /// <returns>Boolean indicating if child can be inserted.</returns>
        public override bool CanInsertChild(Node child, int index)
        {
            // Only numeric, enumeration and check-box views may be rows of a group.
            return child is NumericViewDescriptor || child is EnumerationView.EnumerationViewDescriptor ||
                   child is CheckBoxViewDescriptor;
        }

        void ParameterGroup_RowRemoved(Control row, ParameterGroup.ParameterGroup group)
        {
            // A row removed through the descriptor is already gone from Children, so the event
            // stops here and the other panels are not rebuilt a second time.
            if (!Children.Contains(row.Tag as Node))
            {
                return;
            }

            RemoveChild(row.Tag as Node);

            // Rows that weren't removed via context menu need to be removed from other parameter groups as well
            foreach (ParameterGroup.ParameterGroup pg in _bindings.Keys)
            {
                if (group != pg)
                {
                    pg.Clear();
                    AddRows(pg, true);
                }
            }
        }

        void ParameterGroup_RowAdded(Control row, ParameterGroup.ParameterGroup group)
        {
            // A row that is already a child is ignored, which stops the add and rebuild from
            // looping back.
            if (Children.Contains(row.Tag as Node))
            {
                return;
            }

            AddChild(row.Tag as Node);

            // Rows that weren't added via context menu need to be added to other parameter groups as well
            foreach (ParameterGroup.ParameterGroup pg in _bindings.Keys)
            {
                if (group != pg)
                {
                    pg.Clear();
                    AddRows(pg, true);
                }
            }
        }

        /// <summary>
        /// A panel closed by the user drops its bindings, so it is no longer rebuilt or updated.
        /// </summary>
        void ParameterGroup_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as ParameterGroup.ParameterGroup);
        }

        void AddRows(ParameterGroup.ParameterGroup parameterGroup, bool isInDesignMode)
        {
            foreach (var childControl in GetOrderedControls(isInDesignMode))
            {
                parameterGroup.AddControl(childControl);
            }
        }

        List<Control> GetOrderedControls(bool isInDesignMode)
        {
            var controls = new List<Control>();

            // Build all children
            foreach (IControlDescriptor child in Children)
            {
                // Relies on CreateControl having set the factory and provider first; otherwise
                // this throws.
                controls.Add(_presentationFactory.BuildView(child, _serviceProvider, isInDesignMode));
            }

            // Sort the controls by their Tops
            controls.Sort(CompareControlsByTop);

            return controls;
        }

        int CompareControlsByTop(Control x, Control y)
        {
            return x.Top.CompareTo(y.Top);
        }

        /// <summary>
        /// Determines if an object could become a parent of the node.
        /// </summary>
        /// <param name="node">Node to test for the ability to parent the current instance.</param>
        /// <returns>Boolean indicating if an object could become a parent of the node.</returns>
        public bool CanParent(Node node)
        {
            return node.IsParentedBy(GetType());
        }

        #region ISearchable Members

        /// <summary>
        /// Returns the display name for the control.
        /// </summary>
        public string DisplayName
        {
            get { return Title.ToString(); }
        }

        /// <summary>
        /// Search this node's parameter name, label, and comment.
        /// </summary>
        /// <param name="searchExpression">A regular expression containing the search text.</param>
        /// <param name="options">RegexOptions compatible string defining search options</param>
        /// <param name="parameterDocument">Parameter document to search for localized strings and names</param>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            var results = new List<SearchResultItem>();

            // The title is searched as a regular expression; a malformed expression throws from
            // Regex.IsMatch.
            if (Title != null && Regex.IsMatch(Title.ToString(), searchExpression, options))
            {
                results.Add(new SearchResultItem(false, Title.ToString()));
            }

            foreach (var node in Children)
            {
                var searchableNode = node as ISearchable;
                if (searchableNode != null)
                {
                    results.AddRange(searchableNode.SearchText(searchExpression, options, parameterDocument));
                }
            }

            return results;
        }

        #endregion

        #region ILocalizable Members

        /// <summary>
        /// Returns all localization "index" strings used by this node, excluding its children.
        /// </summary>
        /// <param name="indices">Collection to which the index strings should be added.</param>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Only the group's own title is added; the children add their own indices.
            indices.Add(Title.LocalizationIndex);
        }

        /// <summary>
        /// Assigns a localization index to localizable string.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            // Goes through the Title setter, so assigning indices can be undone.
            Title = new LocalizedString(_title.DefaultText,
                LocalizationProvider.GetLocalizationIndex(null, _title.DefaultText));
        }

        /// <summary>
        /// Clears the localization indices for any localizable string values contained within a LocalizableDescriptor and any descendant LocalizableDescriptors.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            // Keeps the default text and drops the index, also through the undoable setter.
            Title = new LocalizedString(_title.DefaultText);
        }

        #endregion

        /// <summary>
        /// Called by the visitor to assist in rendering the control into graph representations used by code generation and report engines.
        /// </summary>
        /// <param name="formatter">Formatter being used to render content to a string representation</param>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderParameterGroup(Title, ShowRightSeparator, Location, Size, IsShared);
        }

    }
}
