/*
 * Holds the stored settings of a button that runs a device function (function and device name,
 * text, confirmation message, colours, font size, bounds, image) and builds FunctionButton
 * controls from them. Each property setter first creates an edit operation holding the old and new
 * value, then changes the field, then passes the edit to SignalPropertyChanged. Controls created
 * in design mode are tied to the descriptor by one BindingCollection each, kept until the control
 * is disposed, the binding is moved by DeepCopy(Control), or the descriptor is disposed.
 * Deserialization reads each field in the format of the document's version. The designer class
 * keeps and orders a fixed set of grid properties and offers a short action panel.
 */
namespace Obtanix.ToolKit.Tool
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Runtime.Serialization;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using ColorRepresentations;
	using DataAccess;
	using DataAccess.Serialization;
	using Fonts;
	using Localize;
	using Search;
	using Sid;
	using Sid.Descriptors;
	using ToolKit.Tool.UndoRedo;
	using ToolKit.ToolGraph;
	using Obtanix.Utility;

	/// <summary>
	/// Describes a button in a tool that executes a function.
	/// </summary>
	[Serializable]
	public class FunctionButtonDescriptor : Node, IControlDescriptor, ISpecificationChangeListener, IParameterAssociate,
		IDeviceAssociate, ISearchable, ILocalizable, ICompatibleTypesFilterProvider
	{
		private LocalizedString _buttonText;
		private LocalizedFunctionConfirmationMessage _confirmationMessage;
		/// <summary>
		/// Location and Size both read and write this one rectangle, which starts at the origin
		/// with 113 by 23 pixels.
		/// </summary>
		private Rectangle _bounds = new Rectangle(0, 0, 113, 23);
		/// <summary>
		/// These three defaults are the same RunButton values that the ShouldSerialize methods
		/// compare against.
		/// </summary>
		private SerializableFontSize _fontSize = RunButton.DefaultFontSize;
		private SerializableColor _buttonColor = RunButton.BackColorDefault;
		private SerializableColor _textColor = RunButton.ForeColorDefault;
		/// <summary>
		/// Each design-mode control built from this descriptor maps to its binding collection; the
		/// entry leaves when the control is disposed.
		/// </summary>
		private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
		/// <summary>
		/// Holds both the device and the parameter name; the ParameterName and DeviceName
		/// properties read and write its two parts.
		/// </summary>
		private ToolParameterName _toolFunctionName;
		private Image _image;

		#region IParameterAssociate Members

		/// <summary>
		/// Gets and sets the <see cref="ParameterName"/> of this button.
		/// </summary>
		public ParameterName ParameterName
		{
			get { return _toolFunctionName.ParameterName; }
			set
			{
				// An equal value returns before the service lookup, so no edit is recorded.
				if (_toolFunctionName.ParameterName.Equals(value)) return;
				ToolParameterName newFunctionName = new ToolParameterName(_toolFunctionName.DeviceName, value);
				// The new name is checked against the current device before anything changes, so
				// an unknown function throws ArgumentException and leaves the field and the undo
				// history untouched.
				DeviceApplications deviceApplications = (DeviceApplications)GetService(typeof(DeviceApplications));
				var functionDescriptor = deviceApplications.FunctionDescriptor(newFunctionName);
				if (functionDescriptor == null)
				{
					throw new ArgumentException("Invalid ParameterName");
				}
				// The edit is built before the assignment so it captures the previous name.
				var edit = new EditOperation<ParameterName>(this, "ParameterName", _toolFunctionName.ParameterName, value);
				_toolFunctionName.ParameterName = value;
				SignalPropertyChanged(edit);
			}
		}

		public DeviceName DeviceName
		{
			get { return _toolFunctionName.DeviceName; }
			set
			{
				// Unlike ParameterName, the device name is not validated, and an equal value still
				// records an edit.
				var edit = new EditOperation<DeviceName>(this, "DeviceName", _toolFunctionName.DeviceName, value);
				_toolFunctionName.DeviceName = value;
				SignalPropertyChanged(edit);

			}
		}
		#endregion IParameterAssociate Members

		/// <summary>
		/// Gets/sets the button's <see cref="_buttonText"/>.
		/// </summary>
		public LocalizedString ButtonText
		{
			get { return _buttonText; }
			set
			{
				var edit = new EditOperation<LocalizedString>(this, "ButtonText", _buttonText, value);
				_buttonText = value;
				SignalPropertyChanged(edit);
			}
		}

		/// <summary>
		/// Gets/sets the button's <see cref="_confirmationMessage"/>.
		/// </summary>
		public LocalizedFunctionConfirmationMessage ConfirmationMessage
		{
			get { return _confirmationMessage; }
			set
			{
				var edit = new EditOperation<LocalizedFunctionConfirmationMessage>(this, "ConfirmationMessage", _confirmationMessage, value);
				_confirmationMessage = value;
				SignalPropertyChanged(edit);
			}
		}

		public SerializableColor TextColor
		{
			get { return _textColor; }
			set
			{
				var edit = new EditOperation<SerializableColor>(this, "TextColor", _textColor, value);
				_textColor = value;
				SignalPropertyChanged(edit);
			}
		}

		/// <summary>
		/// By the System.ComponentModel ShouldSerialize convention, the property counts as changed,
		/// and can be reset, only when it differs from the RunButton default.
		/// </summary>
		private bool ShouldSerializeTextColor()
		{
			return !_textColor.Equals(RunButton.ForeColorDefault);
		}

		public SerializableColor ButtonColor
		{
			get { return _buttonColor; }
			set
			{
				var edit = new EditOperation<SerializableColor>(this, "ButtonColor", _buttonColor, value);
				_buttonColor = value;
				SignalPropertyChanged(edit);
			}
		}

		private bool ShouldSerializeButtonColor()
		{
			return !_buttonColor.Equals(RunButton.BackColorDefault);
		}

		public SerializableFontSize FontSize
		{
			get { return _fontSize; }
			set
			{
				var edit = new EditOperation<SerializableFontSize>(this, "FontSize", _fontSize, value);
				_fontSize = value;
				SignalPropertyChanged(edit);
			}
		}

		private bool ShouldSerializeFontSize()
		{
			return !_fontSize.Equals(RunButton.DefaultFontSize);
		}

		[Editor(typeof(ImagePropertyEditor), typeof(UITypeEditor))]
		public Image Image
		{
			get { return _image; }
			set
			{
				// Images get their own edit operation type instead of the generic EditOperation.
				var edit = new EditImageOperation(this, "Image", _image, value);
				_image = value;
				SignalPropertyChanged(edit);
			}
		}

		/// <summary>
		/// Gets or sets the coordinates of the upper-left corner of the control relative to the upper-left 
		/// corner of its container.
		/// </summary>
		/// <returns>
		/// The <see cref="T:System.Drawing.Point"/> that represents the upper-left corner of the control 
		/// relative to the upper-left corner of its container.
		/// </returns>
		public Point Location
		{
			get { return _bounds.Location; }
			set
			{
				// The edit stores the whole old rectangle and a new one built with the current
				// Size, so undo restores both; moving a 113 by 23 button to (10, 5) records (10,
				// 5, 113, 23) as the new bounds.
				var edit = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
				_bounds.Location = value;
				SignalPropertyChanged(edit);
			}
		}

		/// <summary>
		/// Gets or sets the size of the control .
		/// </summary>
		/// <returns>
		/// The <see cref="T:System.Drawing.Size"/> that represents the size of the control in pixels.
		/// </returns>
		public Size Size
		{
			get { return _bounds.Size; }
			set
			{
				// The new rectangle keeps the current Location, so a resize undoes to the exact
				// former bounds.
				var edit = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
				_bounds.Size = value;
				SignalPropertyChanged(edit);
			}
		}

		/// <summary>
		/// The filter to use when looking for compatible parameter descriptors.
		/// </summary>
		public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
		{
			get
			{
				// Only parameter descriptors whose data type descriptor is an IntegerDescriptor
				// pass this filter.
				var descriptorFilter = CompatibleParameterDescriptorsProvider
					.FilterOnDataTypeDescriptor(typeof(IntegerDescriptor));
				return descriptorFilter;
			}
		}

		/// <summary>
		/// Used by both DeepCopy overloads: text, confirmation message and function name are new
		/// objects, while colours, font size and bounds are copied by value and the same Image
		/// object is shared with the source. Bindings are not copied, so the copy starts with an
		/// empty map.
		/// </summary>
		private FunctionButtonDescriptor(FunctionButtonDescriptor descriptor)
		{
			_bounds = descriptor._bounds;
			_buttonText = new LocalizedString(descriptor._buttonText);
			if (descriptor._confirmationMessage != null)
			{
				_confirmationMessage = new LocalizedFunctionConfirmationMessage(descriptor._confirmationMessage);
			}
			_textColor = descriptor._textColor;
			_buttonColor = descriptor._buttonColor;
			_fontSize = descriptor._fontSize;
			_toolFunctionName = new ToolParameterName(descriptor._toolFunctionName);
			_image = descriptor._image;
		}

		public FunctionButtonDescriptor(ToolParameterName toolFunctionName, FunctionDescriptor functionDescriptor)
		{
			_toolFunctionName = toolFunctionName;
			// The initial text is the default identifier for the function name, and the
			// confirmation message is built from the function's descriptor.
			_buttonText = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolFunctionName);
			_confirmationMessage = new LocalizedFunctionConfirmationMessage(functionDescriptor);
		}

		public IControlDescriptor DeepCopy()
		{
			return new FunctionButtonDescriptor(this);
		}

		public IControlDescriptor DeepCopy(Control control)
		{
			// When the control is bound to this descriptor, its binding is moved to the copy, so
			// later edits on that control update the copy instead.
			FunctionButtonDescriptor newDescriptor = new FunctionButtonDescriptor(this);
			if (_bindings.ContainsKey(control))
			{
				RemoveBindings(control as FunctionButton);
				newDescriptor.AddBindings(control as FunctionButton);
				
			}
			return newDescriptor;
		}

		#region IControlDescriptor Members
		public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
		{
			// Every setting is copied onto a new button whose Tag points back here; only design
			// mode adds bindings, so runtime controls stay unbound.
			FunctionButton functionButton = new FunctionButton();
			functionButton.Tag = this;
			functionButton.Bounds = _bounds;
			functionButton.ButtonText = _buttonText;
			functionButton.TextColor = _textColor;
			functionButton.ButtonColor = _buttonColor;
			functionButton.FontSize = _fontSize;
			functionButton.ParameterName = _toolFunctionName.ParameterName;
			functionButton.DeviceName = _toolFunctionName.DeviceName;
			functionButton.Image = _image;
			functionButton.ConfirmationMessage = _confirmationMessage;
			if (isInDesignMode) AddBindings(functionButton);
			return functionButton;
		}
		#endregion

		private void AddBindings(FunctionButton functionButton)
		{
			// The Disposed handler removes the entry when the control goes away; Dictionary.Add
			// throws if the same control is bound twice.
			functionButton.Disposed += FunctionButton_Disposed;
			// The ten names are the descriptor's settable properties handed to the binding
			// collection.
			_bindings.Add(functionButton, new BindingCollection(this, functionButton, new[]
			{
				"Location", 
				"Size",
				"ParameterName",
				"DeviceName",
				"ButtonText", 
				"TextColor", 
				"ButtonColor", 
				"FontSize",
				"Image",
				"ConfirmationMessage"
			}));
		}

		private void RemoveBindings(FunctionButton functionButton)
		{
			// Unsubscribing first keeps the Disposed handler from running RemoveBindings again;
			// the indexer throws KeyNotFoundException for a control that was never bound.
			functionButton.Disposed -= FunctionButton_Disposed;
			_bindings[functionButton].Dispose();
			_bindings.Remove(functionButton);
		}

		private void FunctionButton_Disposed(object sender, EventArgs e)
		{
			RemoveBindings(sender as FunctionButton);
		}

		#region ISerializable Members
		/// <summary>
		/// Field initializers run before this body, so any branch that reads nothing for a field
		/// leaves its default value. A missing DocumentSerializationContext is treated as the
		/// newest format.
		/// </summary>
		protected FunctionButtonDescriptor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DocumentSerializationContext documentSerializationContext = context.Context as DocumentSerializationContext;

			// The function name is stored either as a ToolParameterName or, in older data, as a
			// bare ParameterName, which is wrapped with a null device.
			if (info.CanGetValue("_functionName", typeof(ToolParameterName)))
			{
				_toolFunctionName = info.Get<ToolParameterName>("_functionName");
			}
			else
			{
				ParameterName functionName = info.Get<ParameterName>("_functionName");
				_toolFunctionName = new ToolParameterName((DeviceName)null, functionName);
			}

			// Before version 22 font size and colours were not stored; versions 22 to 57 stored
			// the size as a float GDI size, whose read errors keep the default; from 58 it is a
			// SerializableFontSize.
			if (documentSerializationContext != null && documentSerializationContext.Version < 22)
			{
				_fontSize = RunButton.DefaultFontSize;
				_textColor = RunButton.ForeColorDefault;
				_buttonColor = RunButton.BackColorDefault;
			}
			else if (documentSerializationContext != null && documentSerializationContext.Version < 58)
			{
				try
				{
					float fontSize = info.GetSingle("FontSize");
					_fontSize = new SerializableFontSize(fontSize, SerializableFontSize.Units.GdiFontSize);
				}
				catch
				{
					// The font size keeps its default when it cannot be read.
				}
			}
			else
			{
				_fontSize = info.Get<SerializableFontSize>("FontSize");
			}

			// From version 43 colours are SerializableColor; 22 to 42 stored plain Color, and an
			// empty button colour becomes SystemColors.Control; below 22 nothing is read and the
			// defaults set above remain.
			if (documentSerializationContext == null || documentSerializationContext.Version >= 43)
			{
				_textColor = info.Get<SerializableColor>("_textColor");
				_buttonColor = info.Get<SerializableColor>("_buttonColor");
			}
			else if (documentSerializationContext.Version >= 22)
			{
				Color color = info.Get<Color>("_textColor");
				_textColor = new SerializableColor(color);
				color = info.Get<Color>("_buttonColor");
				if (color == Color.Empty)
				{
					color = SystemColors.Control;
				}
				_buttonColor = new SerializableColor(color);
			}

			// Button text is a LocalizedString after version 30, a plain string under "ButtonText"
			// before 22, and a plain string under "_buttonText" from 22 to 30, so version 30 takes
			// the last branch.
			if (documentSerializationContext == null || documentSerializationContext.Version > 30)
			{
				_buttonText = info.Get<LocalizedString>("_buttonText");
			}
			else if (documentSerializationContext.Version < 22)
			{
				_buttonText = new LocalizedString(info.GetString("ButtonText"));
			}
			else
			{
				_buttonText = new LocalizedString(info.GetString("_buttonText"));
			}

			// Images are stored only from version 22 on, so older documents leave the image null.
			if (documentSerializationContext == null || documentSerializationContext.Version >= 22)
			{
				_image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
			}

			// Without a stored confirmation message the field stays null, which the localization
			// methods and the copy constructor allow for.
			if (info.Exists("_confirmationMessage"))
			{
				_confirmationMessage = info.Get<LocalizedFunctionConfirmationMessage>("_confirmationMessage");
			}

			if (documentSerializationContext != null)
			{
				// The colour fix in DeserializationFinished needs the whole document read first,
				// so it is deferred to the context's event.
				documentSerializationContext.DeserializationFinished += DeserializationFinished;
			}

			// Bounds are read the same way in every version.
			_bounds = info.Get<Rectangle>("Bounds");
		}

		private void DeserializationFinished(DocumentSerializationContext context)
		{
			// For versions 43 to 45, a colour whose ARGB equals the RunButton default is swapped
			// for that default object, which the ShouldSerialize methods compare against with
			// Equals.
			if (context.Version >= 43 && context.Version < 46)
			{
				if (_textColor.ArgbValue == RunButton.ForeColorDefault.ArgbValue)
				{
					_textColor = RunButton.ForeColorDefault;
				}
				if (_buttonColor.ArgbValue == RunButton.BackColorDefault.ArgbValue)
				{
					_buttonColor = RunButton.BackColorDefault;
				}
			}
		}

		/// <summary>
		/// Always writes the newest layout; every key here must match what the deserializing
		/// constructor reads for current versions, with the function name stored as a
		/// ToolParameterName.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("_functionName", _toolFunctionName);
			info.AddValue("_buttonText", _buttonText);
			info.AddValue("_confirmationMessage", _confirmationMessage);
			info.AddValue("_textColor", _textColor);
			info.AddValue("_buttonColor", _buttonColor);
			info.AddValue("Bounds", _bounds);
			info.AddValue("FontSize", _fontSize);
			ImageRepository.Singleton.SerializeImage(_image, "Image", info, context);
		}
		#endregion

		#region ISpecificationChangeListener

		/// <summary>
		/// Reads the function's confirmation message from the specification and passes it to the bound controls.
		/// </summary>
		public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport,
			ISynchronizeInvoke synchronizingObject)
		{
			// A null or non-FunctionDescriptor result leaves everything unchanged; otherwise the
			// refreshed message is set on the field and each bound control directly, bypassing the
			// setter, so no undo edit is recorded.
			FunctionDescriptor functionDescriptor = deviceApplications.FunctionDescriptor(_toolFunctionName) as FunctionDescriptor;
			if (functionDescriptor != null)
			{
				_confirmationMessage = LocalizedFunctionConfirmationMessage.Get(_confirmationMessage, functionDescriptor);
				foreach (Control control in _bindings.Keys)
				{
					((FunctionButton)control).ConfirmationMessage = _confirmationMessage;
				}
			}
		}
		#endregion

		#region ILocalizable Members

		public void AddLocalizationIndicesTo(ICollection<string> indices)
		{
			// ButtonText must not be null here; the message index is added only when a message
			// exists.
			indices.Add(ButtonText.LocalizationIndex);
			if (ConfirmationMessage != null)
			{
				indices.Add(ConfirmationMessage.LocalizationIndex);
			}
		}

		public void AssignLocalizationIndices()
		{
			// The index comes from the parameter name path and the default text; assigning through
			// the properties records undo edits and updates bound controls.
			ButtonText = new LocalizedString(ButtonText.DefaultText,
				LocalizationProvider.GetLocalizationIndex(_toolFunctionName.ParameterName.AsArray, ButtonText.DefaultText));
			if (_confirmationMessage != null)
			{
				ConfirmationMessage = new LocalizedFunctionConfirmationMessage(_confirmationMessage,
					LocalizationProvider.GetLocalizationIndex(_confirmationMessage.Name.AsArray, _confirmationMessage.DefaultText));
			}
		}

		public void ClearLocalizationIndices()
		{
			// Keeps the default texts but drops their indices, again through the setters so the
			// change can be undone.
			ButtonText = new LocalizedString(ButtonText.DefaultText);
			if (_confirmationMessage != null)
			{
				ConfirmationMessage = new LocalizedFunctionConfirmationMessage(_confirmationMessage, null);
			}
		}

		#endregion ILocalizable Members

		#region ISearchable Members

		/// <summary>
		/// Searches this button's text for an expression.
		/// </summary>
		/// <param name="searchExpression">The expression to search for.</param>
		/// <param name="options">The options to use when searching for string.</param>
		/// <param name="parameterDocument"> </param>
		/// <returns>Returns a list of search results.</returns>
		public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options,
			ISearchableParameterDocument parameterDocument)
		{
			// Setup.
			var resultItems = new List<SearchResultItem>();

			// Search.
			if (ButtonText != null && Regex.IsMatch(ButtonText.ToString(), searchExpression, options))
			{
				// Only the button text is searched, so at most one result is returned; an invalid
				// expression makes Regex.IsMatch throw.
				resultItems.Add(new SearchResultItem(false, ButtonText.ToString()));
			}

			// An empty list means no match.
			return resultItems;
		}

		#endregion ISearchable Members
		#region NodeBase

		public override void Specify(IGraphRenderer formatter)
		{
			// The font size is passed in pixels and the colours as drawing colours.
			formatter.RenderFunctionButton(
				_toolFunctionName,
				ButtonText, ButtonColor.DrawingColor,
				TextColor.DrawingColor,
				Image,
				FontSize.AsPixels,
				Location,
				Size,
				IsShared,
				ConfirmationMessage);
		}


		public override void Dispose()
		{
			// Each binding is unsubscribed and disposed while iterating, and the map is cleared
			// only after the loop, because removing entries during enumeration would throw.
			foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
			{
				pair.Key.Disposed -= FunctionButton_Disposed;
				pair.Value.Dispose();
			}
			_bindings.Clear();
			base.Dispose();
		}
		#endregion
	}

	internal class FunctionButtonDesigner : ShareableControlDesigner
	{
		private class FunctionActionList : ParameterNameShareableDesignerActionList
		{
			private readonly FunctionButton _functionButton;

			public FunctionActionList(IComponent component)
				: base(component)
			{
				// All forwarding properties below read and write this control.
				_functionButton = component as FunctionButton;
			}

			public override DesignerActionItemCollection GetSortedActionItems()
			{
				var actionItems = new DesignerActionItemCollection();
				// Button text is offered in the panel only while it has no localization index.
				if (string.IsNullOrEmpty(_functionButton.ButtonText.LocalizationIndex))
				{
					actionItems.Add(new DesignerActionPropertyItem("ButtonText", "Button Text", "Appearance"));
				}
				actionItems.Add(new DesignerActionPropertyItem("ParameterName", "Parameter Name", "Data"));
				actionItems.Add(new DesignerActionPropertyItem("FontSize", "Font Size", "Appearance"));
				actionItems.Add(new DesignerActionPropertyItem("TextColor", "Text Color", "Appearance"));
				actionItems.Add(new DesignerActionPropertyItem("ButtonColor", "Button Color", "Appearance"));
				// The sharing item invokes a method named ShareControl on this list.
				actionItems.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));
				return actionItems;
			}

			[Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
			public ParameterName ParameterName
			{
				get { return _functionButton.ParameterName; }
				set { _functionButton.ParameterName = value; }
			}

			[SystemColorName(KnownColor.Control)]
			public SerializableColor ButtonColor
			{
				get { return _functionButton.ButtonColor; }
				set { _functionButton.ButtonColor = value; }
			}

			[SystemColorName(KnownColor.ControlText)]
			public SerializableColor TextColor
			{
				get { return _functionButton.TextColor; }
				set { _functionButton.TextColor = value; }
			}

			public SerializableFontSize FontSize
			{
				get { return _functionButton.FontSize; }
				set { _functionButton.FontSize = value; }
			}

			[Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
			public LocalizedString ButtonText
			{
				get { return _functionButton.ButtonText; }
				set { _functionButton.ButtonText = value; }
			}
		}

		private DesignerActionListCollection _actionLists;

		protected override void PostFilterProperties(IDictionary properties)
		{
			// Keeps only these properties, in this order.
			string[] names = new[]
			{
				"ParameterName",
				"DeviceName",
				"ButtonText",
				"Location",
				"Size",
				"FontSize",
				"TextColor",
				"Height",
				"Width",
				"Top",
				"Left",
				"ButtonColor",
				"Image",
				"ConfirmationMessage"
			};
			// Every descriptor is looked up before the dictionary is cleared, since afterwards the
			// entries would be gone.
			PropertyDescriptor[] adjusted = new PropertyDescriptor[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				adjusted[i] = (PropertyDescriptor)properties[names[i]];
			}
			properties.Clear();
			for (int i = 0; i < names.Length; i++)
			{
				// Reinserting in array order gives the grid this property order and drops every
				// property not listed.
				properties[names[i]] = adjusted[i];
			}
			base.PostFilterProperties(properties);
		}

		public override DesignerActionListCollection ActionLists
		{
			get
			{
				// The action list is built on first access and reused afterwards.
				if (_actionLists == null)
				{
					_actionLists = new DesignerActionListCollection();
					_actionLists.Add(new FunctionActionList(Component));
				}
				return _actionLists;
			}
		}
	}
}
