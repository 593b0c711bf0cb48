/*
 * Describes a buffered editing panel as a serializable node holding a title and bounds, and builds
 * a BufferedEditingPanel whose contents are produced from this node's children through the
 * presentation factory. In design mode each built panel is bound to Location, Size and Title and
 * is tracked in _bindings. Controls added to or removed from a bound panel update the child list
 * and rebuild every other bound panel. The node also handles copying, serialization, text search,
 * parenting rules, localization indices and graph rendering.
 */
#region Namespace Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PI = System.Reflection.PropertyInfo;

using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.BufferedEditing;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

#endregion Namespace Imports

namespace Obtanix.ToolKit.Tool
{
	[Serializable]
	public class BufferedEditingViewDescriptor : Node, IControlDescriptor, IExportable, ISearchable, IContainerControlDescriptor, ILocalizable
	{
		System.IServiceProvider _serviceProvider;
		PresentationFactory _presentationFactory;
		BufferedEditingViewModel _viewModel;

		/// <summary>
		/// Default text for new descriptors; constructors that copy or deserialize replace it.
		/// </summary>
		LocalizedString _title = new LocalizedString("Add Title Here");
		public LocalizedString Title
		{
			get { return _title; }
			set
			{
				// The operation is built before assignment so it captures the old title; building
				// it afterwards would record the new value as both old and new.
				var operation = new EditOperation<LocalizedString>(this, "Title", _title, value);
				_title = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Location and Size share this one rectangle. A new descriptor starts at the origin with a
		/// size of 500 by 350.
		/// </summary>
		Rectangle _bounds = new Rectangle(0, 0, 500, 350);
		public Point Location
		{
			get { return _bounds.Location; }
			set
			{
				// Because Rectangle is a struct, _bounds is passed as a copy of the old bounds.
				// The new rectangle keeps the current Size and takes only the new location.
				var operation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
				_bounds.Location = value;
				SignalPropertyChanged(operation);
			}
		}
		public Size Size
		{
			get { return _bounds.Size; }
			set
			{
				var operation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
				_bounds.Size = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Holds one binding collection per design-mode panel built from this descriptor. Entries
		/// are added by AddBindings and removed by RemoveBindings or Dispose.
		/// </summary>
		private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

		#region Constructors

		/// <summary>
		/// Shared by DeepCopy and ShallowCopy. isDeepCopy decides whether each child is deep-copied
		/// or the same child node is added to the copy. The view model, services and bindings are
		/// not copied.
		/// </summary>
		BufferedEditingViewDescriptor(BufferedEditingViewDescriptor descriptor, bool isDeepCopy)
		{
			_bounds = descriptor._bounds;
			_title = descriptor._title;

			foreach (IControlDescriptor child in descriptor.Children)
			{
				AddChild(isDeepCopy ? (child.DeepCopy() as Node) : (child as Node));
			}
		}

		public BufferedEditingViewDescriptor()
		{
		}

		/// <summary>
		/// The keys "_title" and "Bounds" must match those written in GetObjectData.
		/// </summary>
		protected BufferedEditingViewDescriptor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_title = info.Get<LocalizedString>("_title");
			_bounds = info.Get<Rectangle>("Bounds");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("_title", _title);
			info.AddValue("Bounds", _bounds);
		}

		public override void Dispose()
		{
			// The Disposed handler is detached first, so disposing the panel later cannot call
			// RemoveBindings for an entry that Clear has already removed.
			foreach (KeyValuePair<Control, BindingCollection> bindingPair in _bindings)
			{
				bindingPair.Key.Disposed -= BufferedEditingPanel_Disposed;
				bindingPair.Value.Dispose();
			}
			// Clearing after the loop avoids changing the dictionary while it is being enumerated.
			_bindings.Clear();

			if (_viewModel != null)
			{
				_viewModel.Dispose();
				_viewModel = null;
			}

			base.Dispose();
		}
		#endregion Constructors

		#region IControlDescriptor Members

		public IControlDescriptor DeepCopy()
		{
			return new BufferedEditingViewDescriptor(this, isDeepCopy: true);
		}

		public IControlDescriptor DeepCopy(Control control)
		{
			BufferedEditingViewDescriptor newBufferedEditingViewDescriptor = new BufferedEditingViewDescriptor(this, isDeepCopy: true);

			// If the control is a panel bound to this descriptor, its bindings move to the copy,
			// and the panel then edits the copy instead of this node.
			if (_bindings.ContainsKey(control))
			{
				RemoveBindings(control as BufferedEditingPanel);
				newBufferedEditingViewDescriptor.AddBindings(control as BufferedEditingPanel);
			}

			return newBufferedEditingViewDescriptor;
		}

		public Control CreateControl(bool isInDesignMode, System.IServiceProvider serviceProvider, PresentationFactory presentationFactory)
		{
			// Stored because AddControls reuses them when the event handlers rebuild panels later.
			_serviceProvider = serviceProvider;
			_presentationFactory = presentationFactory;
			// The view model is created once and shared by every panel this descriptor builds
			// afterwards.
			if (_viewModel == null) _viewModel = new BufferedEditingViewModel(this, null, serviceProvider, (IUserInteraction)serviceProvider.GetService(typeof(IUserInteraction)));

			BufferedEditingPanel bufferedEditingControl = new BufferedEditingPanel(_viewModel, this)
			{
				Tag = this,
				Title = Title,
				Bounds = _bounds
			};
			AddControls(bufferedEditingControl, isInDesignMode);

			// Only design-mode panels get property bindings and child-sync events.
			if (isInDesignMode)
			{
				AddBindings(bufferedEditingControl);
			}

			return bufferedEditingControl;
		}

		#endregion IControlDescriptor Members

		#region IExportable Members

		public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, System.Globalization.CultureInfo cultureInfo)
		{
		}

		#endregion IExportable Members

		#region Private Methods

		/// <summary>
		/// Builds one view per child, in child order, through the presentation factory and adds
		/// each view to the panel.
		/// </summary>
		void AddControls(BufferedEditingPanel bufferedEditingPanel, bool isInDesignMode)
		{
			List<Control> controls = new List<Control>();
			foreach (IControlDescriptor descriptor in Children)
			{
				controls.Add(_presentationFactory.BuildView(descriptor, _serviceProvider, isInDesignMode));
			}

			foreach (Control control in controls)
			{
				bufferedEditingPanel.AddControl(control);
			}
		}

		void AddBindings(BufferedEditingPanel bufferedEditingPanel)
		{
			bufferedEditingPanel.Disposed += BufferedEditingPanel_Disposed;
			bufferedEditingPanel.PanelControlAdded += BufferedEditingPanelControlAdded;
			bufferedEditingPanel.PanelControlRemoved += BufferedEditingPanelControlRemoved;
			_bindings.Add(bufferedEditingPanel, new BindingCollection(this, bufferedEditingPanel, new[] { "Location", "Size", "Title" }));
		}

		void RemoveBindings(BufferedEditingPanel bufferedEditingPanel)
		{
			bufferedEditingPanel.Disposed -= BufferedEditingPanel_Disposed;
			bufferedEditingPanel.PanelControlAdded -= BufferedEditingPanelControlAdded;
			bufferedEditingPanel.PanelControlRemoved -= BufferedEditingPanelControlRemoved;
			_bindings[bufferedEditingPanel].Dispose();
			_bindings.Remove(bufferedEditingPanel);
		}

		/// <summary>
		/// Ignores controls whose Tag is not one of this node's children. Otherwise the node is
		/// removed, and every other bound panel is cleared and rebuilt from Children. The panel
		/// that raised the event is skipped because it already shows the change.
		/// </summary>
		void BufferedEditingPanelControlRemoved(Control control, BufferedEditingPanel panel)
		{
			if (!Children.Contains(control.Tag as Node))
				return;

			RemoveChild(control.Tag as Node);

			foreach (BufferedEditingPanel bufferedEditingPanel in _bindings.Keys)
			{
				if (!ReferenceEquals(panel, bufferedEditingPanel))
				{
					bufferedEditingPanel.Clear();
					AddControls(bufferedEditingPanel, isInDesignMode: true);
				}
			}
		}

		void BufferedEditingPanelControlAdded(Control control, BufferedEditingPanel panel)
		{
			// Returning early when the node is already a child prevents a second add, for example
			// when a rebuild re-adds existing controls.
			if (Children.Contains(control.Tag as Node))
				return;

			AddChild(control.Tag as Node);

			foreach (BufferedEditingPanel bufferedEditingPanel in _bindings.Keys)
			{
				if (!ReferenceEquals(panel, bufferedEditingPanel))
				{
					bufferedEditingPanel.Clear();
					AddControls(bufferedEditingPanel, isInDesignMode: true);
				}
			}
		}

		/// <summary>
		/// The sender is expected to be a panel registered by AddBindings.
		/// </summary>
		void BufferedEditingPanel_Disposed(object sender, EventArgs e)
		{
			RemoveBindings(sender as BufferedEditingPanel);
		}
		#endregion Private Methods

		#region Node Overrides

		public override bool ChildrenCanBeMoved
		{
			get { return true; }
		}

		#endregion Node Overrides

		#region ISearchable Members

		/// <summary>
		/// Finds a title match first, then appends the results of every searchable child. For
		/// example, a matching title with one matching child gives two items, with the title first.
		/// </summary>
		public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
		{
			List<SearchResultItem> searchResults = new List<SearchResultItem>();

			if (Title != null && Regex.IsMatch(Title.ToString(), searchExpression, options))
			{
				searchResults.Add(new SearchResultItem(false, Title.ToString()));
			}

			foreach (Node child in Children)
			{
				if (child is Search.ISearchable)
				{
					searchResults.AddRange((child as Search.ISearchable).SearchText(searchExpression, options, parameterDocument));
				}
			}

			return searchResults;
		}

		#endregion

		#region IContainerControlDescriptor Members

		public Node ShallowCopy()
		{
			return new BufferedEditingViewDescriptor(this, isDeepCopy: false);
		}

		/// <summary>
		/// Rejects nodes under a ParameterGroupDescriptor, this node itself, pages, other
		/// descriptors of this type, and nodes that contain this type at any depth. Together these
		/// checks stop buffered editing panels from being nested.
		/// </summary>
		public bool CanParent(Node node)
		{
			return !node.IsParentedBy(typeof(ParameterGroupDescriptor))
				&& node != this
				&& !(node is Page)
				&& !node.GetType().Equals(GetType())
				&& !node.IsChildAtAnyLevelOfType(GetType());
		}

		public string DisplayName
		{
			get { return "Buffered Editing Panel: " + Title; }
		}

		#endregion

		public override void NotifyParentsChanged()
		{
			base.NotifyParentsChanged();

			// Flags the view model as invalid when any ancestor is of this same type, which covers
			// nesting that CanParent did not prevent.
			if (_viewModel != null)
				_viewModel.IsInvalidState = this.IsParentAtAnyLevelOfType(GetType());
		}

        #region Localization

        /// <summary>Adds all localization indices of this descriptor to the provided collection.</summary>
        /// <param name="indices">The collection to add localization indices to.</param>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(Title.LocalizationIndex);
        }

        /// <summary>Assigns localization indices to all localizable data of this descriptor.</summary>
        public void AssignLocalizationIndices()
        {
            // The assignment goes through the Title setter, so it records an edit operation and
            // signals a property change.
            Title = new LocalizedString(Title.DefaultText, LocalizationProvider.GetLocalizationIndex(null, Title.DefaultText));
        }

        /// <summary>Clears the localization indices of all localizable data of this descriptor.</summary>
        public void ClearLocalizationIndices()
        {
            Title = new LocalizedString(Title.DefaultText);
        }

        #endregion Localization

        /// <summary>
        /// Passes IsShared along with the title and bounds so the renderer can show them.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderBufferedEditingPanel(Title, Location, Size, IsShared);
        }
    }
}
