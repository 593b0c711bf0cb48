using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
  /// <summary>
  /// Describes a <see cref="RunButton"/>
  /// </summary>
  [Serializable]
  public class RunButtonDescriptor : Node, IControlDescriptor, ISearchable, ILocalizable
  {
    /// <summary>
    /// The text shown on the run button
    /// </summary>
    private LocalizedString _buttonText;

    /// <summary>
    /// The text color, defaults to the default foreground color
    /// </summary>
    private SerializableColor _textColor = RunButton.ForeColorDefault;

    /// <summary>
    /// The button color, defaults to the default background color
    /// </summary>
    private SerializableColor _buttonColor = RunButton.BackColorDefault;

    /// <summary>
    /// The font size, defaults to the default font size
    /// </summary>
    private SerializableFontSize _fontSize = RunButton.DefaultFontSize;

    /// <summary>
    /// The button image
    /// </summary>
    private Image _image;

    /// <summary>
    /// The command that should be executed when the run button is pressed.
    /// </summary>
    private string _command;

    /// <summary>
    /// The arguments for the command that should be executed when the run button is pressed.
    /// </summary>
    private string _commandArguments;

    /// <summary>
    /// Dictionary with bindings for the run controls instantiated by the descriptor.
    /// This bindings are only used in design mode for the property grid.
    /// </summary>
    private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

    /// <summary>
    /// The position and size of this run button
    /// </summary>
    private Rectangle _bounds = new Rectangle(0, 0, 75, 23);

    /// <summary>
    /// Initializes a new instance of the <see cref="RunButtonDescriptor"/> class that is a copy of the specified run button descriptor.
    /// </summary>
    /// <param name="descriptor">The descriptor.</param>
    private RunButtonDescriptor(RunButtonDescriptor descriptor)
    {
      // Copies every field except the bindings, so the copy starts with no controls attached;
      // AddBindings attaches them where needed.
      _bounds = descriptor._bounds;
      // The localized text gets a new instance so that replacing it on the copy does not touch the
      // source; the image is shared by reference.
      _buttonText = new LocalizedString(descriptor._buttonText);
      _textColor = descriptor._textColor;
      _buttonColor = descriptor._buttonColor;
      _fontSize = descriptor._fontSize;
      _image = descriptor._image;
      _command = descriptor._command;
      _commandArguments = descriptor._commandArguments;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RunButtonDescriptor"/> class.
    /// </summary>
    public RunButtonDescriptor()
    {
      // A new button shows "RunButton" without a localization index until
      // AssignLocalizationIndices is called.
      _buttonText = new LocalizedString("RunButton");
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RunButtonDescriptor"/> class instance with serialized data.
    /// </summary>
    /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> to populate with data</param>
    /// <param name="context">The destination <see cref="T:System.Runtime.Serialization.StreamingContext"></see> for this serialization</param>
    protected RunButtonDescriptor(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // The context is null when the object is not read as part of a document, and is then treated
      // as the current format.
      DocumentSerializationContext documentContext = context.Context as DocumentSerializationContext;
      _buttonText = info.Get<LocalizedString>("_buttonText");
      _bounds = info.Get<Rectangle>("Bounds");
      // The image is read through the shared repository with the same key "Image" that
      // GetObjectData writes.
      _image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
      _command = info.GetString("_command");
      _commandArguments = info.GetString("_commandArguments");

      // From file version 43 on, colors are stored as SerializableColor; earlier files hold plain
      // Color values under the same names.
      if (documentContext == null || documentContext.Version >= 43)
      {
        _textColor = info.Get<SerializableColor>("_textColor");
        _buttonColor = info.Get<SerializableColor>("_buttonColor");
      }
      else
      {
        //// For compatibility it is possible to convert this color into a serializable color but the serialized values are transformed
        Color color = info.Get<Color>("_textColor");
        _textColor = new SerializableColor(color);

        color = info.Get<Color>("_buttonColor");
        _buttonColor = new SerializableColor(color);
      }

      // Before version 55 the font size was a bare float in GDI units. Newer files, and reads
      // without a document context, expect a SerializableFontSize.
      if (documentContext != null && documentContext.Version < 55)
      {
        float generalFontSize = info.GetSingle("FontSize");
        _fontSize = new SerializableFontSize(generalFontSize, SerializableFontSize.Units.GdiFontSize);
      }
      else
      {
        _fontSize = info.Get<SerializableFontSize>("FontSize");
      }

      // The color fix-up for versions 43 to 45 can only run once the whole document is read, so it
      // is deferred to the context's finished event.
      if (documentContext != null)
      {
        documentContext.DeserializationFinished += DeserializationFinished;
      }
    }

    /// <summary>
    /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> to populate with data.</param>
    /// <param name="context">The destination <see cref="T:System.Runtime.Serialization.StreamingContext"></see> for this serialization.</param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("_buttonText", _buttonText);
      info.AddValue("_textColor", _textColor);
      info.AddValue("_buttonColor", _buttonColor);
      info.AddValue("Bounds", _bounds);
      info.AddValue("FontSize", _fontSize);
      ImageRepository.Singleton.SerializeImage(_image, "Image", info, context);
      info.AddValue("_command", _command);
      info.AddValue("_commandArguments", _commandArguments);
    }

    /// <summary>
    /// A method that is called when the deserialization is finished.
    /// </summary>
    private void DeserializationFinished(DocumentSerializationContext context)
    {
      // Only files from versions 43 to 45 are affected. A color whose ARGB equals the default is
      // replaced by the default instance itself, so that the Equals checks in ShouldSerialize...
      // see it as unchanged.
      if (context.Version >= 43
          && context.Version < 46)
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
    /// Clears all bindings.
    /// </summary>
    public override void Dispose()
    {
      // Unsubscribes from each control's Disposed event first, so a later disposal of a control
      // cannot call back into this descriptor after it is disposed.
      foreach (KeyValuePair<Control, BindingCollection> binding in _bindings)
      {
        binding.Key.Disposed -= RunButton_Disposed;
        binding.Value.Dispose();
      }

      _bindings.Clear();
      base.Dispose();
    }

    /// <summary>
    /// The command that should be executed when the run button is pressed.
    /// </summary>
    public string Command
    {
      get
      {
        return _command;
      }

      set
      {
        // Each setter builds the undo operation before the field changes, so the operation records
        // the old value next to the new one; the change is signalled after the field is written.
        EditOperation<string> operation = new EditOperation<string>(this, "Command", _command, value);
        _command = value;
        SignalPropertyChanged(operation);
      }
    }

    /// <summary>
    /// Gets the arguments for the command that are executed when the run button is pressed.
    /// </summary>
    public string CommandArguments
    {
      get
      {
        return _commandArguments;
      }

      set
      {
        EditOperation<string> operation = new EditOperation<string>(this, "CommandArguments", _commandArguments, value);
        _commandArguments = value;
        SignalPropertyChanged(operation);
      }
    }

    /// <summary>
    /// Gets the text for this button.
    /// The value is localized.
    /// </summary>
    public LocalizedString ButtonText
    {
      get
      {
        return _buttonText;
      }

      set
      {
        EditOperation<LocalizedString> operation = new EditOperation<LocalizedString>(this, "ButtonText", _buttonText, value);
        _buttonText = value;
        SignalPropertyChanged(operation);
      }
    }

    /// <summary>
    /// The color of the button text.
    /// </summary>
    public SerializableColor TextColor
    {
      get
      {
        return _textColor;
      }

      set
      {
        EditOperation<SerializableColor> operation = new EditOperation<SerializableColor>(this, "TextColor", _textColor, value);
        _textColor = value;
        SignalPropertyChanged(operation);
      }
    }

    /// <summary>
    /// Called by name from the designer serialization; a default color is not written out.
    /// </summary>
    private bool ShouldSerializeTextColor()
    {
      return !_textColor.Equals(RunButton.ForeColorDefault);
    }

    /// <summary>
    /// The color of the button.
    /// </summary>
    public SerializableColor ButtonColor
    {
      get
      {
        return _buttonColor;
      }

      set
      {
        EditOperation<SerializableColor> operation = new EditOperation<SerializableColor>(this, "ButtonColor", _buttonColor, value);
        _buttonColor = value;
        SignalPropertyChanged(operation);
      }
    }

    private bool ShouldSerializeButtonColor()
    {
      return !_buttonColor.Equals(RunButton.BackColorDefault);
    }

    /// <summary>
    /// The font size of the text shown on the run button.
    /// </summary>
    public SerializableFontSize FontSize
    {
      get
      {
        return _fontSize;
      }

      set
      {
        EditOperation<SerializableFontSize> operation = new EditOperation<SerializableFontSize>(this, "FontSize", _fontSize, value);
        _fontSize = value;
        SignalPropertyChanged(operation);
      }
    }

    private bool ShouldSerializeFontSize()
    {
      return !_fontSize.Equals(RunButton.DefaultFontSize);
    }

    /// <summary>
    /// The button image.
    /// </summary>
    public Image Image
    {
      get
      {
        return _image;
      }

      set
      {
        EditImageOperation operation = new EditImageOperation(this, "Image", _image, value);
        _image = value;
        SignalPropertyChanged(operation);
      }
    }

    /// <summary>
    /// The location of this object related to its parent.
    /// </summary>
    public Point Location
    {
      get
      {
        return _bounds.Location;
      }

      set
      {
        // Location and Size share one undo type, and both record the full rectangle so that undo
        // restores position and size together.
        EditBoundsOperation operation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
        // _bounds is a struct field, so changing .Location on it writes the stored value directly.
        _bounds.Location = value;
        SignalPropertyChanged(operation);
      }
    }

    /// <summary>
    /// The width and height of the run button in pixels. Defaults to (75, 23):
    /// 75 pixel wide, 23 pixels high.
    /// </summary>
    public Size Size
    {
      get
      {
        return _bounds.Size;
      }

      set
      {
        EditBoundsOperation operation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
        _bounds.Size = value;
        SignalPropertyChanged(operation);
      }
    }

    /// <summary>
    /// Returns a copy of this run button descriptor.
    /// </summary>
    /// <returns>A copy of the descriptor instance</returns>
    public IControlDescriptor DeepCopy()
    {
      return new RunButtonDescriptor(this);
    }

    /// <summary>
    /// Returns a copy of this run button descriptor.
    /// </summary>
    /// <param name="control">The control that sets the property of this control descriptor.</param>
    /// <returns>A copy of the descriptor instance</returns>
    public IControlDescriptor DeepCopy(Control control)
    {
      RunButtonDescriptor descriptorCopy = new RunButtonDescriptor(this);

      // DeepCopy(control) moves the control's bindings from this descriptor to the copy, so the
      // property grid then edits the copy. Controls without bindings are left as they are.
      if (_bindings.ContainsKey(control))
      {
        //// Move the bindings to the new descriptor
        RemoveBindings(control as RunButton);
        descriptorCopy.AddBindings(control as RunButton);
      }

      return descriptorCopy;
    }

    /// <summary>
    /// Creates a control based on this descriptor.
    /// </summary>
    /// <param name="isInDesignMode">Values indicating whether attributes are set in design mode or at runtime</param>
    /// <param name="serviceProvider">The service provider</param>
    /// <param name="presentationFactory">Provides access to presentation related properties</param>
    /// <returns>The run button control</returns>
    public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
    {
      RunButton runButton = new RunButton();
      // Tag points back to the descriptor; the designers cast Control.Tag to Node to read the
      // sharing state.
      runButton.Tag = this;
      runButton.Bounds = _bounds;
      runButton.ButtonText = _buttonText;
      runButton.TextColor = _textColor;
      runButton.ButtonColor = _buttonColor;
      runButton.FontSize = _fontSize;
      runButton.Image = _image;
      runButton.Command = _command;
      runButton.CommandArguments = _commandArguments;
      // Bindings exist only in design mode. At runtime the control just gets copies of the values.
      if (isInDesignMode)
      {
        //// Binding guarantees that designer and property grid work together.
        AddBindings(runButton);
      }

      return runButton;
    }

    /// <summary>
    /// Adds the bindings for the passed run button.
    /// </summary>
    /// <param name="runButton">The run button in which the bindings are to be added</param>
    private void AddBindings(RunButton runButton)
    {
      runButton.Disposed += RunButton_Disposed;
      // Dictionary.Add throws if the same control is bound twice; DeepCopy checks ContainsKey
      // before it moves a binding.
      _bindings.Add(runButton, new BindingCollection(this, runButton, "ButtonText", "Location", "Size", "TextColor", "ButtonColor", "FontSize", "Image", "Command", "CommandArguments"));
    }

    /// <summary>
    /// Removes the bindings of the passed run button.
    /// </summary>
    /// <param name="runButton">The run button in which the bindings are to be removed</param>
    private void RemoveBindings(RunButton runButton)
    {
      runButton.Disposed -= RunButton_Disposed;
      _bindings[runButton].Dispose();
      _bindings.Remove(runButton);
    }

    /// <summary>
    /// Is called when the associated run button control is disposed.
    /// </summary>
    private void RunButton_Disposed(object sender, EventArgs e)
    {
      // When the control is disposed, its binding is released and the dictionary entry is dropped,
      // so the descriptor does not keep a reference to a dead control.
      RemoveBindings(sender as RunButton);
    }

    /// <summary>
    /// Searches text for match with the searched expression and saves it as <see cref="SearchResultItem" />.
    /// </summary>
    /// <param name="searchExpression">Searched string expression</param>
    /// <param name="options">Options for the regular expressions match</param>
    /// <param name="parameterDocument">The parameter document to search in</param>
    /// <returns>Collection of matching items</returns>
    public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
    {
      List<SearchResultItem> resultItemList = new List<SearchResultItem>();
      // searchExpression is taken as a regular expression, not literal text. Only the button text
      // is searched; command and arguments are not.
      if (ButtonText != null && Regex.IsMatch(ButtonText.ToString(), searchExpression, options))
      {
        resultItemList.Add(new SearchResultItem(false, ButtonText.ToString()));
      }

      return resultItemList;
    }

    /// <summary>
    /// Checks every property whether or not it is a localized string.
    /// All localized strings get their index added to the passed collection.
    /// </summary>
    /// <param name="indices">The collection to which all indices of localized strings should be added.</param>
    public void AddLocalizationIndicesTo(ICollection<string> indices)
    {
      // This assumes ButtonText is not null, unlike SearchText, which checks for it.
      indices.Add(ButtonText.LocalizationIndex);
    }

    /// <summary>
    /// Assigns localization indices to the localized properties of this run button that do not yet have an index.
    /// </summary>
    public void AssignLocalizationIndices()
    {
      // A new LocalizedString is assigned through the setter, so this change is recorded for undo
      // and signalled like any edit. The index comes from the default text.
      ButtonText = new LocalizedString(
        ButtonText.DefaultText,
        LocalizationProvider.GetLocalizationIndex(null, ButtonText.DefaultText));
    }

    /// <summary>
    /// Clears the localization indices of all localizable properties.
    /// </summary>
    public void ClearLocalizationIndices()
    {
      // Keeps the default text but drops the index, which brings back the ButtonText item in the
      // smart tag panel.
      ButtonText = new LocalizedString(ButtonText.DefaultText);
    }

    /// <summary>
    /// Specifies the content of this object.
    /// </summary>
    /// <param name="formatter">The graph renderer to use.</param>
    public override void Specify(IGraphRenderer formatter)
    {
      formatter.RenderRunButton(Command, CommandArguments, ButtonText, ButtonColor.DrawingColor, TextColor.DrawingColor, Image, FontSize.AsPixels, Location, Size, IsShared);
    }
  }
}
