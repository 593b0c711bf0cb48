/*
 * Abstract graph node that owns a page collection and a localized name, and keeps
 * PagesVisibilityConfiguration children whose mappings are keyed by page Guid. The constructor
 * subscribes PageDeleted, so deleting a page drops its mapping through
 * UpdatePagesVisibilityConfiguration. Dispose unhooks that handler and nulls the collection, which
 * IsDisposed reports. Deserialization picks the name and page formats by document version, and
 * defers handler wiring and stale-mapping cleanup until the serialization context reports it has
 * finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.ToolGraph
{
	[Serializable]
	public abstract class BaseView : Node, IDeviceApplicationsProvider, ILocalizable, IPageProvider
	{
		public abstract DeviceApplications DeviceApplications { get; }

		private PageCollection _pages;
		private LocalizedString _name;

		public event Action<BaseView> NameChanged;

		public BaseView(string name)
		{
			_pages = new PageCollection(this);
			_name = new LocalizedString(name);
			_pages.PageDeleted += PageDeleted;
		}

		public override void Dispose()
		{
			base.Dispose();
			// Once _pages is null, a further Dispose call does nothing beyond base.Dispose.
			if (_pages == null)
				return;
			_pages.PageDeleted -= PageDeleted;
			_pages.Dispose();
			_pages = null;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_name", _name);
		}

		public BaseView(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			var serializationContext = (DocumentSerializationContext)context.Context;
			// With no context, or with a version above 30 and a stored _name, the name is read as
			// a LocalizedString. Otherwise a stored _name is a plain string that gets wrapped, and
			// failing that the _specification entry is used. If neither entry exists, _name stays
			// null.
			if (serializationContext == null || serializationContext.Version > 30 && info.Exists("_name"))
			{
				_name = info.Get<LocalizedString>("_name");
			}
			else if (info.Exists("_name"))
			{
				_name = new LocalizedString(info.GetString("_name"));
			}
			else if (info.Exists("_specification"))
			{
				// For backwards compatibility.
				_name = new LocalizedString(info.GetString("_specification"));
			}

			// Pages are read from the stream only for versions below 29. Later versions, or no
			// context, start with an empty collection owned by this view.
			if (serializationContext != null && serializationContext.Version < 29)
			{
				_pages = info.Get<PageCollection>("_pages");
			}
			else
			{
				_pages = new PageCollection(this);
			}

			if (serializationContext != null)
			{
				// This runs after the whole document is deserialized, so Pages and Children are
				// complete before the cleanup inspects them. Without a context, PageDeleted is not
				// subscribed here.
				serializationContext.DeserializationFinished += ((DocumentSerializationContext ctx) =>
				{
					Pages.PageDeleted += PageDeleted;

					// Removes page visibility mappings that reference pages which no longer exist.
					if (serializationContext != null && serializationContext.Version == 51)
					{
						// For version 51 only, mappings whose Guid no longer resolves to a page
						// are dropped, and emptied configurations are removed. Keys are collected
						// first so the key collection is not changed while it is enumerated.
						// PagesVisibilityConfigurations returns a new list, so RemoveChild does
						// not disturb this loop.
						foreach (PagesVisibilityConfiguration pagesVisibilityConfiguration in PagesVisibilityConfigurations)
						{
							var keysToRemove = new List<Guid>();
							foreach (Guid key in pagesVisibilityConfiguration.PageVisibilityMappings.Keys)
							{
								if (Pages.GetPage(key) == null)
								{
									keysToRemove.Add(key);
								}
							}
							foreach (Guid key in keysToRemove)
							{
								pagesVisibilityConfiguration.PageVisibilityMappings.Remove(key);
							}
							if (pagesVisibilityConfiguration.PageVisibilityMappings.Count == 0)
							{
								RemoveChild(pagesVisibilityConfiguration);
							}
						}
					}
				});
			}
		}

		public void FixupOnDeserializationFinished()
		{
			_pages.FixupOnDeserializationFinished(this);
		}

		public bool IsDisposed
		{
			get { return _pages == null; }
		}

		public PageCollection Pages
		{
			get { return _pages; }
		}

		public LocalizedString Name
		{
			get { return _name; }
			set
			{
				// Blank or whitespace-only names are ignored without raising events or recording
				// an edit.
				if (string.IsNullOrWhiteSpace(value.ToString()))
				{
					return;
				}

				// The edit operation captures the old name before _name is overwritten, and it is
				// signalled only after NameChanged listeners have run.
				Tool.UndoRedo.EditOperation<LocalizedString> editOperation =
					new Tool.UndoRedo.EditOperation<LocalizedString>(
						this, "Name", _name, value);
				_name = value;

				if (NameChanged != null)
				{
					NameChanged(this);
				}

				this.SignalPropertyChanged(editOperation);
			}
		}

		public override object GetService(Type serviceType)
		{
			if (serviceType == typeof(IPageProvider))
			{
				return this;
			}

			return base.GetService(serviceType);
		}

		public bool AllowShare(Node sharedNode)
		{
			return sharedNode is Page;
		}

		public IEnumerable<PagesVisibilityConfiguration> PagesVisibilityConfigurations
		{
			get
			{
				// A new list is built on each access, so callers may add or remove children while
				// iterating the result.
				return Children.Where(child => child is PagesVisibilityConfiguration).Select(child => child as PagesVisibilityConfiguration).ToList();
			}
		}

		public PagesVisibilityConfiguration GetPagesVisibilityConfiguration(Page page)
		{
			if (page == null)
				return null;
			return PagesVisibilityConfigurations.FirstOrDefault(
				pagesVisibilityConfiguration => pagesVisibilityConfiguration.ConfiguresPage(page.Guid));
		}

		private PagesVisibilityConfiguration GetPagesVisibilityConfiguration(ParameterDescriptor parameterDescriptor)
		{
			return PagesVisibilityConfigurations.FirstOrDefault(pagesVisibilityConfiguration => pagesVisibilityConfiguration.ParameterDescriptor.Equals(parameterDescriptor));
		}

		public void UpdatePagesVisibilityConfiguration(Page page, PagesVisibilityConfiguration newConfiguration)
		{
			// Finds any configuration already bound to the new parameter, so a page moving to that
			// parameter joins it instead of a second configuration being added.
			PagesVisibilityConfiguration existingConfigurationForNewConfigurationParameter =
				newConfiguration == null ? null : GetPagesVisibilityConfiguration(newConfiguration.ParameterDescriptor);
			UpdatePagesVisibilityConfiguration(page, newConfiguration, GetPagesVisibilityConfiguration(page), existingConfigurationForNewConfigurationParameter);
		}

		public Page GetPage(Guid pageGuid)
		{
			return _pages.GetPage(pageGuid);
		}

		public override bool CanRemoveChild(Node child)
		{
			return !(child is ToolHomePage);
		}

		/// <summary>
		/// At least one page must remain: a view with 3 pages allows removing 2 but not 3.
		/// </summary>
		public override bool CanRemoveChildren(Node[] children)
		{
			return children.Length < _pages.PageCount;
		}

		public override bool CanMoveChildDown(Node child)
		{
			if (!(child is Page))
				return false;
			var page = (Page)child;
			return !(page is ToolHomePage) && Pages.GetIndexOf(page) < (Pages.PageCount - 1);
		}

		public override bool CanMoveChildUp(Node child)
		{
			if (!(child is Page))
				return false;
			var page = (Page)child;
			// A page already at index 1 cannot move up, so nothing is moved into index 0; a
			// ToolHomePage can never move.
			return !(page is ToolHomePage) && Pages.GetIndexOf(page) != 1;
		}

		public virtual bool CanCreateSharedCopy
		{
			get { return true; }
		}

		private void UpdatePagesVisibilityConfiguration(Page page,
			PagesVisibilityConfiguration newConfiguration, PagesVisibilityConfiguration existingPageConfiguration, PagesVisibilityConfiguration existingParameterConfiguration)
		{
			// Reaching the second branch implies newConfiguration is non-null, because
			// existingParameterConfiguration is only found through it. There the mapping and
			// UpdateContinuously are replaced in place. In the last branch the page's old mapping
			// is removed, dropping an emptied configuration, before it joins the parameter's
			// configuration or the new one is added.
			if (existingPageConfiguration == null && existingParameterConfiguration == null)
			{
				if (newConfiguration != null)
				{
					AddChild(newConfiguration);
				}
			}
			else if (existingPageConfiguration == existingParameterConfiguration)
			{
				existingPageConfiguration.AddOrReplacePageVisibilityMap(page, newConfiguration.PageVisibilityMappings[page.Guid]);
				existingPageConfiguration.UpdateContinuously = newConfiguration.UpdateContinuously;
			}
			else
			{
				if (existingPageConfiguration != null)
				{
					existingPageConfiguration.RemovePageVisibilityMap(page);
					if (existingPageConfiguration.PageVisibilityMappings.Count == 0)
					{
						RemoveChild(existingPageConfiguration);
					}
				}
				if (newConfiguration != null)
				{
					if (existingParameterConfiguration == null)
					{
						AddChild(newConfiguration);
					}
					else
					{
						existingParameterConfiguration.AddOrReplacePageVisibilityMap(page, newConfiguration.PageVisibilityMappings[page.Guid]);
					}
				}
			}
		}

		protected void NotifySpecificationChangedListeners(Node node, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
		{
			foreach (Node child in node.Children)
			{
				if (child is ISpecificationChangeListener)
				{
					((ISpecificationChangeListener)child).SpecificationChanged(DeviceApplications, specificationChangedReport, synchronizingObject);
				}
				// Recursion covers every child, listener or not, so listeners at any depth are
				// notified.
				NotifySpecificationChangedListeners(child, specificationChangedReport, synchronizingObject);
			}
		}

		protected override void NotifySubGraphChanged(Stack<Node> nodeHierarchy, NodeChangeType changeType)
		{
			base.NotifySubGraphChanged(nodeHierarchy, changeType);
			if (changeType == NodeChangeType.Added)
			{
				// Stack.ToList lists items top to bottom, so Last picks the element pushed first.
				SetContext(nodeHierarchy.ToList().Last());
			}
		}

		protected virtual void SetContext(Node node)
		{
			// The base version only walks the subtree; overrides act on each node and call base to
			// continue the walk.
			foreach (Node child in node.Children)
			{
				SetContext(child);
			}
		}

		protected void AddPages(PageCollection pages)
		{
			foreach (Page page in pages)
			{
				AddChild(page);
			}
		}

		private void PageDeleted(IPageCollection pages, Page deletedPage)
		{
			// Passing null removes the page's mapping and drops its configuration if that leaves
			// it empty.
			if (GetPagesVisibilityConfiguration(deletedPage) != null)
			{
				UpdatePagesVisibilityConfiguration(deletedPage, null);
			}
		}

		public virtual void AddLocalizationIndicesTo(ICollection<string> indices)
		{
			indices.Add(Name.LocalizationIndex);
		}

		public virtual void AssignLocalizationIndices()
		{
			// Assigning through Name records an undo operation and raises NameChanged like any
			// rename.
			Name = new LocalizedString(Name.DefaultText, LocalizationProvider.GetLocalizationIndex(null, Name.DefaultText));
		}

		public virtual void ClearLocalizationIndices()
		{
			Name = new LocalizedString(Name.DefaultText);
		}
	}
}
