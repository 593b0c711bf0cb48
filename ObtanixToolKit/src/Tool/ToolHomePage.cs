/*
 * The home page node of a tool graph. It keeps its tool-properties panel child in step with
 * ToolProperties.ShowPropertiesOnHomePage: a change to that flag adds or removes the panel, and
 * removing the panel directly clears the flag. It accepts only label, image and properties-panel
 * types as children, cannot be shared or have nodes inserted before it, and unsubscribes from the
 * properties on Dispose.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;
using Obtanix.Utility;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
	[Serializable]
	public class ToolHomePage : Page, IDisposable
	{
		#region Constructors

		/// <summary>
		/// Leaves both the descriptor and the properties null.
		/// </summary>
		public ToolHomePage() : base("Home")
		{
		}

		public ToolHomePage(ToolProperties toolProperties) : base("Home")
		{
			_toolPropertiesDescriptor = new ToolPropertiesPanelDescriptor();
			_toolProperties = toolProperties;
			// Subscribing before the first sync means later flag changes are followed as well.
			_toolProperties.PropertyChanged += ToolPropertiesPropertyChanged;
			AddRemoveToolPropertiesPanelFromChildren();
		}

				#region Dispose

		/// <summary> Unsubscribes from the tool properties </summary>
		public override void Dispose()
		{
			if (_toolProperties != null)
			{
				_toolProperties.PropertyChanged -= ToolPropertiesPropertyChanged;
				_toolProperties = null;
			}
			base.Dispose();
		}

		#endregion
		#endregion

		#region Serialization

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_toolPropertiesDescriptor", _toolPropertiesDescriptor);
		}

		/// <summary>
		/// Only the panel descriptor is restored; the ToolProperties setter must be assigned
		/// afterwards to subscribe to the flag and sync the panel.
		/// </summary>
		protected ToolHomePage(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_toolPropertiesDescriptor = info.Get<ToolPropertiesPanelDescriptor>("_toolPropertiesDescriptor");
		}
		#endregion

		#region Public Properties
		/// <summary> Sets the tool properties </summary>
		public ToolProperties ToolProperties
		{
			set
			{
				_toolProperties = value;
				// Subscribes to the new instance and applies its current flag immediately.
				_toolProperties.PropertyChanged += ToolPropertiesPropertyChanged;
				AddRemoveToolPropertiesPanelFromChildren();
			}
		}

		private void ToolPropertiesPropertyChanged(string property)
		{
			// Change events for other properties are ignored.
			if (property.Equals("ShowPropertiesOnHomePage"))
			{
				AddRemoveToolPropertiesPanelFromChildren();
			}
		}

		private void AddRemoveToolPropertiesPanelFromChildren()
		{
			// This calls the class's own RemoveChild override, which sets the flag to false only
			// if the panel is currently a child.
			if (!_toolProperties.ShowPropertiesOnHomePage)
			{
				RemoveChild(_toolPropertiesDescriptor);
				return;
			}
			// Prevents adding the same descriptor a second time when the flag is raised again.
			if (!Children.Contains(_toolPropertiesDescriptor))
			{
				AddChild(_toolPropertiesDescriptor);
			}
		}
		
		#endregion

		#region Public Methods
		public override bool CanParent(string typeName)
		{
			// Compares exact full type names, so subclasses or types from other namespaces are
			// refused.
			return typeName.Equals("Obtanix.ToolKit.Tool.ToolLabel")
				   || typeName.Equals("Obtanix.ToolKit.Tool.ToolLabelDescriptor")
				   || typeName.Equals("Obtanix.ToolKit.Tool.StaticImage")
				   || typeName.Equals("Obtanix.ToolKit.Tool.StaticImageDescriptor")
				   || typeName.Equals("Obtanix.ToolKit.Tool.ToolPropertiesPanelViewModelElementHost")
				   || typeName.Equals("Obtanix.ToolKit.Tool.ToolPropertiesPanelView");
		}

		public override bool CanParent(Node node)
		{
			return CanParent(node.GetType().ToString());
		}
		#endregion

		#region Sharing
		public override bool CanShare
		{
			get
			{
				return false;
			}
		}
		#endregion

		public override bool CanInsertBefore
		{
			get { return false; }
		}

		public override void RemoveChild(Node child)
		{
			// Removing the panel by any route turns the flag off, so the flag and the child list
			// stay in agreement.
			if (child is ToolPropertiesPanelDescriptor)
			{
				if (Children.Contains(child))
				{
					_toolProperties.ShowPropertiesOnHomePage = false;
				}
			}
			base.RemoveChild(child);
		}

		public const string RenameError = "You cannot change the name of the home page.";
		public const string DefaultHomePageName = "Home";

		private ToolPropertiesPanelDescriptor _toolPropertiesDescriptor;
		private ToolProperties _toolProperties;
	}
}
