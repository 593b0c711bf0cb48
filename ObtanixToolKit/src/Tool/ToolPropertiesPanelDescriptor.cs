/*
 * A graph node describing the tool-properties panel: it is docked at the top at a fixed origin,
 * and only its size can be edited and saved. Size edits are recorded as an EditBoundsOperation for
 * undo. Search matches the tool's name, version and description only while the panel is shown on
 * the home page, and rendering passes dock, location, size and shared state to the renderer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	[Serializable]
	public class ToolPropertiesPanelDescriptor : Node, IControlDescriptor, ISearchable, ILocalizable
	{
		/// <summary>
		/// Default 400×200, which is kept when older serialized data has no "Bounds" value.
		/// </summary>
		private Rectangle _bounds = new Rectangle(0, 0, 400, 200);

		#region Constructors
		public ToolPropertiesPanelDescriptor()
		{
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Bounds", _bounds);
		}

		protected ToolPropertiesPanelDescriptor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Data saved without "Bounds" still deserializes and keeps the default size.
			if (info.Exists("Bounds"))
			{
				_bounds = info.Get<Rectangle>("Bounds");
			}
		}
		#endregion

		#region IControlDescriptor
		public Point Location
		{
			// Always at the origin; the setter ignores assignments because placement comes from
			// DockStyle.Top.
			get { return new Point(0, 0); }
			set { }
		}

		public Size Size
		{
			get { return _bounds.Size; }
			set
			{
				// Only the height is compared, so a width-only change such as 400×200 to 500×200
				// returns here without recording anything.
				if (_bounds.Size.Height == value.Height)
					return;

				// The operation captures the old bounds before _bounds is changed; the new bounds
				// are anchored at Location, which is always (0,0).
				var editBoundsOp = new EditBoundsOperation(this,
				                                           "Size",
				                                           _bounds,
				                                           new Rectangle(Location, value));

				_bounds.Size = value;
				SignalPropertyChanged(editBoundsOp);
			}
		}

		public DockStyle Dock
		{
			get { return DockStyle.Top; }
		}

		public IControlDescriptor DeepCopy()
		{
			throw new NotImplementedException();
		}

		public IControlDescriptor DeepCopy(Control control)
		{
			throw new NotImplementedException();
		}

		public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region ISearchable
		public List<SearchResultItem> SearchText(String searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
		{
			var results = new List<SearchResultItem>();
			// The tool document is reached through this node's service lookup, so it must be
			// provided by the graph the node belongs to.
			var service = (IToolDocumentProvider)GetService(typeof(IToolDocumentProvider));
			var toolDocument = service.ToolDocument;

			bool showPropertiesOnHomePage = toolDocument.ShowPropertiesOnHomePage;
			if (showPropertiesOnHomePage)
			{
				// Name, version and description are matched separately, and each match adds its
				// own text as a result.
				if (toolDocument.ToolName != null && Regex.IsMatch(toolDocument.ToolName.ToString(), searchExpression, options))
				{
					results.Add(new SearchResultItem(false, toolDocument.ToolName.ToString()));
				}

				if (toolDocument.Version != null && Regex.IsMatch(toolDocument.Version.ToString(), searchExpression, options))
				{
					results.Add(new SearchResultItem(false, toolDocument.Version.ToString()));
				}

				if (toolDocument.Description != null && Regex.IsMatch(toolDocument.Description.ToString(), searchExpression, options))
				{
					results.Add(new SearchResultItem(false, toolDocument.Description.ToString()));
				}
			}
			return results;
		}
		#endregion

		#region ILocalizable
		public void AddLocalizationIndicesTo(ICollection<string> indices)
		{

		}

		public void AssignLocalizationIndices()
		{
		}

		public void ClearLocalizationIndices()
		{
		}

		public override void Specify(IGraphRenderer formatter)
		{
			formatter.RenderToolPropertiesPanel(Dock, Location, Size, IsShared);
		}
		#endregion
	}
}
