using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing.Text;
using System.Linq;
using System.Security.Permissions;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.Utility;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Alignment;
using Obtanix.ToolKit.Search;

namespace Obtanix.ToolKit.Tool
{
  /// <summary>
  /// Descriptor for a NavigationButton that can be used to switch the displayed page branch (PagesViewModel).
  /// </summary>
  [Serializable]
  public class NavigationButtonDescriptor : ToolGraph.Node, IControlDescriptor
  {
    #region --- Overhead ---

    private NavigationButtonDescriptor(NavigationButtonDescriptor descriptor)
    {
      _bounds = descriptor._bounds;
      _pageGuid = descriptor._pageGuid;
      _buttonText = new LocalizedString(descriptor._buttonText);
      _textColor = descriptor._textColor;
      _buttonColor = descriptor._buttonColor;
      _fontSize = descriptor._fontSize;
      _image = descriptor._image;
    }

    /// <summary>
    /// default name root for this graph node
    /// </summary>
    public const string NavigationButtonDefaultName = "NavigationButton";

    /// <summary>
    /// Standard constructor for new instance
    /// </summary>
    public NavigationButtonDescriptor()
    {
      _buttonText = new LocalizedString(NavigationButtonDefaultName);
    }

    /// <summary>
    /// Standard deserialization constructor.
    /// </summary>
    /// <param name="info">Serialized object data.</param>
    /// <param name="context">Streaming context.</param>
    protected NavigationButtonDescriptor(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      var serContext = context.Context as DocumentSerializationContext;
      // A null serialization context is treated as the newest format. Up to version 19 the file
      // held the whole Page object under "_page", and only its Guid is kept; a null page leaves
      // _pageGuid at Guid.Empty, so the Page getter returns null.
      if ((serContext == null) || (serContext.Version > 19))
      {
        _pageGuid = info.Get<Guid>("_pageGuid");
      }
      else
      {
        var oldPage = info.Get<Page>("_page");
        if (oldPage != null)
        {
          _pageGuid = oldPage.Guid;
        }
      }

      if ((serContext == null) || (serContext.Version > 30))
      {
        _buttonText = info.Get<LocalizedString>("_buttonText");
      }
      else
      {
        _buttonText = new LocalizedString(info.GetString("Text"));
      }

      if ((serContext == null) || (serContext.Version >= 34))
      {
        try
        {
          // Up to version 50, "_fontSize" is a bare float in GDI units, and from 51 to 55 a bare
          // float in DIP units. From 56 on, or with no context, it is a SerializableFontSize. A
          // read failure leaves the field initializer's RunButton.DefaultFontSize in place.
          if (serContext != null && serContext.Version < 51)
          {
            float fontSize = info.GetSingle("_fontSize");
            _fontSize = new SerializableFontSize(fontSize, SerializableFontSize.Units.GdiFontSize);
          }
          else if (serContext != null && serContext.Version < 56)
          {
            float fontSize = info.GetSingle("_fontSize");
            _fontSize = new SerializableFontSize(fontSize, SerializableFontSize.Units.DipFontSize);
          }
          else
          {
            _fontSize = info.Get<SerializableFontSize>("_fontSize");
          }
        }
        catch
        {
          // ignore - will use default font size
        }

        // The image is read only from version 34 on, or with no context. Older files leave _image
        // null, meaning no image.
        _image = ImageRepository.Singleton.DeserializeImage("Image", info, context);
      }
      // Versions 34 to 42 stored the colors as plain Color values, which are wrapped here. Below
      // 34 neither branch runs, so the RunButton defaults from the field initializers remain.
      if (serContext != null && serContext.Version >= 34 && serContext.Version < 43)
      {
        _textColor = new SerializableColor(info.Get<Color>("_textColor"));

        _buttonColor = new SerializableColor(info.Get<Color>("_buttonColor"));
      }
      else if (serContext == null || serContext.Version >= 43)
      {
        _textColor = info.Get<SerializableColor>("_textColor");
        _buttonColor = info.Get<SerializableColor>("_buttonColor");
      }

      // The fix-up in DeserializationFinished must wait until the whole document is read, so it is
      // registered here rather than run inline. With no context it is never registered.
      if (serContext != null)
        serContext.DeserializationFinished += DeserializationFinished;

      // Bounds is read in every format version, so a stream without it fails deserialization.
      _bounds = info.Get<Rectangle>("Bounds");
    }

    /// <summary>
    /// Standard serialization method.
    /// </summary>
    /// <param name="info">Serialized object data.</param>
    /// <param name="context">Streaming context.</param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);

      info.AddValue("_pageGuid", _pageGuid);
      info.AddValue("_buttonText", _buttonText);
      info.AddValue("Bounds", _bounds);
      info.AddValue("_textColor", _textColor);
      info.AddValue("_buttonColor", _buttonColor);
      info.AddValue("_fontSize", _fontSize);

      // The image goes through ImageRepository under the key "Image", matching the
      // DeserializeImage call in the deserialization constructor.
      ImageRepository.Singleton.SerializeImage(_image, "Image", info, context);
    }

    private void DeserializationFinished(DocumentSerializationContext context)
    {
      // For versions 43 to 45, a color whose ARGB equals the default is replaced with the default
      // instance itself. ShouldSerializeTextColor and ShouldSerializeButtonColor compare with
      // Equals, so this lets such colors count as defaults again.
      if ((context.Version >= 43) && (context.Version < 46))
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
    #endregion

    #region --- Common properties ---

    /// <summary>
    /// The text displayed in navigation button
    /// </summary>
    public LocalizedString ButtonText
    {
      get { return _buttonText; }
      set
      {
        // The edit operation captures the old value before the field changes, so undo can restore
        // it.
        var editOperation = new EditOperation<LocalizedString>(this, "ButtonText", _buttonText, value);
        _buttonText = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// Color of text displayed in navigation button as
    /// 32-bit ARGB value.
    /// </summary>
    public SerializableColor TextColor
    {
      get { return _textColor; }
      set
      {
        var editOperation = new EditOperation<SerializableColor>(this, "TextColor", _textColor, value);
        _textColor = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// Colors equal to RunButton.ForeColorDefault are treated as unchanged from the default.
    /// </summary>
    private bool ShouldSerializeTextColor()
    {
      return (!_textColor.Equals(RunButton.ForeColorDefault));
    }

    /// <summary>
    /// Background color of the button as 32-bit ARGB value.
    /// </summary>
    public SerializableColor ButtonColor
    {
      get { return _buttonColor; }
      set
      {
        var editOperation = new EditOperation<SerializableColor>(this, "ButtonColor", _buttonColor, value);
        _buttonColor = value;
        SignalPropertyChanged(editOperation);
      }
    }
    private bool ShouldSerializeButtonColor()
    {
      return (!_buttonColor.Equals(RunButton.BackColorDefault));
    }

    /// <summary>
    /// Size of the font in which the text of the button is displayed
    /// </summary>
    public SerializableFontSize FontSize
    {
      get { return _fontSize; }
      set
      {
        var editOperation = new EditOperation<SerializableFontSize>(this, "FontSize", _fontSize, value);
        _fontSize = value;
        SignalPropertyChanged(editOperation);
      }
    }

    private bool ShouldSerializeFontSize()
    {
      return (!_fontSize.Equals(RunButton.DefaultFontSize));
    }

    /// <summary>
    /// The background image of the button which is displayed
    /// in addition to the button text. This image can be null indicating
    /// no image
    /// </summary>
    public Image Image
    {
      get { return _image; }
      set
      {
        var editOperation = new EditImageOperation(this, "Image", _image, value);
        _image = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// The location of the button
    /// </summary>
    public Point Location
    {
      get { return _bounds.Location; }
      set
      {
        // The undo record keeps the whole old rectangle, with the new one built from the new
        // location and the current size.
        var editOperation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
        _bounds.Location = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// The size of the button
    /// </summary>
    public Size Size
    {
      get { return _bounds.Size; }

      set
      {
        var editOperation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
        _bounds.Size = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// The Guid of the Page which should be displayed after button press
    /// </summary>
    public Guid PageGuid
    {
      get { return _pageGuid; }
      set
      {
        var editOperation = new EditPageGuidOperation(this, "PageGuid", _pageGuid, value);
        _pageGuid = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// The Page which should be displayed after button press.
    /// If no page Guid is set, null is returned.
    /// </summary>
    public Page Page
    {
      get {
        // Guid.Empty means no target page, and PagesViewModel is not consulted. Otherwise
        // PagesViewModel must be set before this getter is used.
        if (_pageGuid.Equals(Guid.Empty))
          return null;

        return PagesViewModel.GetPage(_pageGuid);
      }

      set
      {
        // value must not be null, because its Guid is read before any change. The undo record
        // holds Guids, not Page objects.
        var editOperation = new EditPageGuidOperation(this, "Page", _pageGuid, value.Guid);
        _pageGuid = value.Guid;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// The default button size is 75 by 23 at the origin.
    /// </summary>
    private Rectangle _bounds = new Rectangle(0, 0, 75, 23);
    private LocalizedString _buttonText;
    private Image _image;
    private Guid _pageGuid = Guid.Empty;
    private SerializableFontSize _fontSize = RunButton.DefaultFontSize;
    private SerializableColor _textColor = RunButton.ForeColorDefault;
    private SerializableColor _buttonColor = RunButton.BackColorDefault;
    /// <summary> The page view model the navigation button should use to retrieve its pages from </summary>
    public PagesViewModel PagesViewModel;

    #endregion

    #region --- IControlDescriptor ---

    /// <summary>
    /// Deep copy method.
    /// </summary>
    public IControlDescriptor DeepCopy()
    {
      // The copy gets its own LocalizedString, but the font size, the colors and the Image
      // reference are shared with the source. PagesViewModel is not copied.
      return new NavigationButtonDescriptor(this);
    }

    /// <summary>
    /// Deep copy in design mode method.
    /// </summary>
    public IControlDescriptor DeepCopy(Control control)
    {
      // This descriptor only renders through Specify and never creates a control, so design-mode
      // copying is unsupported.
      throw new NotSupportedException();
    }

    /// <summary>
    /// Creates a control out of the serialized information.
    /// </summary>
    public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
    {
      throw new NotSupportedException();
    }
    #endregion

    #region --- ISearchable ---
    /// <summary>
    /// Specifies what part of this object may contain searchable content (only applies to first level ISearchables)
    /// </summary>
    public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
    {
      var searchResults = new List<SearchResultItem>();
      // Matching uses the current display text from ToString(), not a localization index. A null
      // text yields an empty result list.
      if (ButtonText != null && (Regex.IsMatch(ButtonText.ToString(), searchExpression, options)))
      {
        searchResults.Add(new SearchResultItem(false, ButtonText.ToString()));
      }

      return searchResults;
    }
    #endregion

    #region --- ILocalizable ---

    /// <summary>
    /// Adds all localization indices which are used by this object to the given collection.
    /// </summary>
    public void AddLocalizationIndicesTo(ICollection<string> indices)
    {
      // ButtonText must not be null here.
      indices.Add(ButtonText.LocalizationIndex);
    }

    /// <summary>
    /// Creates localization indices for every localized string, which has none, and overwrites the corresponding
    /// entry in the current localization object
    /// </summary>
    public void AssignLocalizationIndices()
    {
      // The new LocalizedString goes through the ButtonText setter, so the change is recorded for
      // undo and signalled.
      ButtonText = new LocalizedString(ButtonText.DefaultText, LocalizationProvider.GetLocalizationIndex(null, ButtonText.DefaultText));
    }

    /// <summary>
    /// Clears all localization indices from this object (ILocalizable)
    /// </summary>
    public void ClearLocalizationIndices()
    {
      ButtonText = new LocalizedString(ButtonText.DefaultText);
    }
    #endregion

    #region --- System.ComponentModel.ISpecifiable ---
    /// <summary>
    /// Calls the appropriate method to draw this object.
    /// </summary>
    public override void Specify(ToolGraph.IGraphRenderer formatter)
    {
      // The font size is passed in pixels, whatever unit it was stored in.
      formatter.RenderNavigationButton(
        ButtonText,
        PageGuid,
        ButtonColor.DrawingColor,
        TextColor.DrawingColor,
        Image,
        FontSize.AsPixels,
        Location,
        Size,
        IsShared);
    }
    #endregion

  }


  /// <summary>
  /// Descriptor for a tool label that can be created using the
  /// ToolLabel class.
  /// </summary>
  [Serializable]
  public class ToolLabelDescriptor : ToolGraph.Node, IControlDescriptor
  {
    #region --- Overhead ---

    private ToolLabelDescriptor(ToolLabelDescriptor descriptor)
    {
      _bounds = descriptor._bounds;
      // The text and the StringFormat are copied into new objects. The font, alignment and color
      // references are shared.
      _text = new LocalizedString(descriptor._text);
      _textDirection = descriptor._textDirection;
      _stringFormat = new StringFormat(descriptor._stringFormat);
      _textAlign = descriptor._textAlign;
      _font = descriptor._font;
      _textColor = descriptor._textColor;
    }

    /// <summary>
    /// Standard constructor.
    /// </summary>
    public ToolLabelDescriptor()
    {
      _text = new LocalizedString("Tool Label");
    }

    /// <summary>
    /// Standard serialization method.
    /// </summary>
    /// <param name="info">Serialized object data.</param>
    /// <param name="context">Streaming context.</param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);

      info.AddValue("_textDirection", _textDirection);

      info.AddValue("FormatFlags", (int)_stringFormat.FormatFlags);
      info.AddValue("Trimming", (int)_stringFormat.Trimming);
      info.AddValue("Text", LocalizedText);
      info.AddValue("Bounds", _bounds);
      info.AddValue("TextAlign", TextAlign);
      info.AddValue("Font", Font);
      info.AddValue("TextColor", TextColor);
    }

    /// <summary>
    /// Standard deserialization constructor.
    /// </summary>
    /// <param name="info">Serialized object data.</param>
    /// <param name="context">Streaming context.</param>
    protected ToolLabelDescriptor(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // This is a direct cast, so a non-null context of another type throws here. A null context
      // is read as the newest format.
      var serContext = (DocumentSerializationContext)context.Context;
      
      if ((serContext == null) || (serContext.Version > 30))
      {
        LocalizedText = info.Get<LocalizedString>("Text");
      }
      else
      {
        LocalizedText = new LocalizedString(info.GetString("Text"));
      }
      // Versions 31 to 42 stored a plain Color under "ForeColor". Version 30 and below read no
      // color and keep ToolLabel.TextColorDefault.
      if (serContext != null && serContext.Version > 30 && serContext.Version < 43)
      {
        _textColor = new SerializableColor(info.Get<Color>("ForeColor"));
      }
      else if (serContext == null || serContext.Version >= 43)
      {
        _textColor = info.Get<SerializableColor>("TextColor");
      }
      _bounds = info.Get<Rectangle>("Bounds");

      _textDirection = info.Get<TextDir>("_textDirection");

      if ((serContext == null) || (serContext.Version >= 8))
      {
        // From version 8 on, only the flags and trimming are stored, as ints, into the
        // StringFormat created by the field initializer. Earlier files stored the StringFormat
        // object itself.
        _stringFormat.FormatFlags = (StringFormatFlags)info.GetInt32("FormatFlags");
        _stringFormat.Trimming = (StringTrimming)info.GetInt32("Trimming");
      }
      else
      {
        _stringFormat = info.Get<StringFormat>("_stringFormat");
      }

      // Versions 6 to 30 stored only the size and style, so the family comes from
      // Control.DefaultFont. Versions 31 to 57 stored a GDI Font and a raw ContentAlignment int.
      if ((serContext != null) && (serContext.Version >= 6) && (serContext.Version <= 30))
      {
        _font = new SerializableFont(new Font(Control.DefaultFont.FontFamily, info.GetSingle("FontSize"), info.Get<FontStyle>("FontStyle")));
        TextAlign = new SerializableContentAlignment((ContentAlignment)info.GetInt32("TextAlign"));
      }
      else if ((serContext != null) && (serContext.Version > 30 && serContext.Version <= 57))
      {
        _font = new SerializableFont(info.Get<Font>("Font"));
        TextAlign = new SerializableContentAlignment((ContentAlignment)info.GetInt32("TextAlign"));
      }
      else
      {
        // This branch also covers a null context and versions below 6, which are read as the
        // newest layout.
        _font = info.Get<SerializableFont>("Font");
        TextAlign = info.Get<SerializableContentAlignment>("TextAlign");
      }

      if (serContext != null)
        serContext.DeserializationFinished += DeserializationFinished;
    }

    void DeserializationFinished(DocumentSerializationContext context)
    {
      // This has the same 43 to 45 color fix-up as the navigation button: a color matching the
      // default is replaced with the default instance.
      if ((context.Version >= 43) && (context.Version < 46))
      {
        // If text color is the default value for text color, always set it to the default value.
        if (_textColor.ArgbValue == ToolLabel.TextColorDefault.ArgbValue)
        {
          _textColor = ToolLabel.TextColorDefault;
        }
     }
    }

    /// <summary>
    /// Handler invoked when instance may release disposable resources.
    /// </summary>
    public override void Dispose()
    {
      // Handlers are detached before each binding is disposed, so a later Disposed event from a
      // control cannot call back into this descriptor.
      foreach (KeyValuePair<Control, BindingCollection> pair in _bindings)
      {
        pair.Key.Disposed -= ToolLabel_Disposed;
        pair.Value.Dispose();
      }

      _bindings.Clear();

      base.Dispose();
    }

    #endregion

    #region --- IControlDescriptor ---

    /// <summary>
    /// Deep copy method.
    /// </summary>
    public IControlDescriptor DeepCopy()
    {
      return new ToolLabelDescriptor(this);
    }

    /// <summary>
    /// Deep copy in design mode method.
    /// </summary>
    public IControlDescriptor DeepCopy(Control control)
    {
      var descriptor = new ToolLabelDescriptor(this);
      // Bindings of the given design-mode control move from this descriptor to the copy, so edits
      // on that control update the copy.
      if (_bindings.ContainsKey(control))
      {
        RemoveBindings(control as ToolLabel);
        descriptor.AddBindings(control as ToolLabel);
      }
      return descriptor;
    }

    /// <summary>
    /// Creates a control out of the serialized information.
    /// </summary>
    public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
    {
      // Tag links the control back to this descriptor. Font, text, alignment and color are passed
      // by reference.
      var toolLabel = new ToolLabel
      {
        Tag = this,
        Bounds = _bounds,
        LocalizedText = _text,
        TextDirection = _textDirection,
        TextTrimming = _stringFormat.Trimming,
        TextFormat = (OrientableLabel.StringFormats)_stringFormat.FormatFlags,
        TextAlign = _textAlign,
        Font = Font,
        TextColor = _textColor
      };
      // Only design-mode controls are bound, so runtime controls do not write back into the
      // descriptor.
      if (isInDesignMode)
      {
        AddBindings(toolLabel);
      }

      return toolLabel;
    }

    private void AddBindings(ToolLabel toolLabel)
    {
      toolLabel.Disposed += ToolLabel_Disposed;
      // Dictionary.Add throws if this control is already bound. The names listed must match
      // properties on both this descriptor and ToolLabel.
      _bindings.Add(toolLabel,
        new BindingCollection(
          this,
          toolLabel,
          new[]{"LocalizedText","Location","Size", "TextDirection","TextTrimming","TextFormat","TextAlign", "Font", "TextColor"}));
    }

    private void RemoveBindings(ToolLabel toolLabel)
    {
      toolLabel.Disposed -= ToolLabel_Disposed;
      // This assumes the control is still in _bindings. Dispose unhooks the Disposed handler
      // first, so this path is not run twice for one control.
      _bindings[toolLabel].Dispose();
      _bindings.Remove(toolLabel);
    }

    private void ToolLabel_Disposed(object sender, EventArgs e)
    {
      RemoveBindings(sender as ToolLabel);
    }

    #endregion

    #region --- ISearchable ---
    /// <summary>
    /// Specifies what part of this object may contain searchable content (only applies to first level ISearchables)
    /// </summary>
    public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
    {
      var searchResults = new List<SearchResultItem>();
      if (LocalizedText != null && (Regex.IsMatch(LocalizedText.ToString(), searchExpression, options)))
      {
        searchResults.Add(new SearchResultItem(false, LocalizedText.ToString()));
      }

      return searchResults;
    }

    #endregion

    #region --- ILocalizable ---

    /// <summary>
    /// Adds all localization indices which are used by this object to the given collection.
    /// </summary>
    public void AddLocalizationIndicesTo(ICollection<string> indices)
    {
      indices.Add(LocalizedText.LocalizationIndex);
    }

    /// <summary>
    /// Creates localization indices for every localized string, which has none, and overwrites the corresponding
    /// entry in the current localization object
    /// </summary>
    public void AssignLocalizationIndices()
    {
      LocalizedText = new LocalizedString(LocalizedText.DefaultText, LocalizationProvider.GetLocalizationIndex(null, LocalizedText.DefaultText));
    }

    /// <summary>
    /// Clears all localization indices from this object (ILocalizable)
    /// </summary>
    public void ClearLocalizationIndices()
    {
      LocalizedText = new LocalizedString(LocalizedText.DefaultText);
    }
    #endregion

    #region --- System.ComponentModel.ISpecifiable ---
    /// <summary>
    /// Calls the appropriate method to draw this object.
    /// </summary>
    public override void Specify(ToolGraph.IGraphRenderer formatter)
    {
      // _font is read directly here, so it must not be null.
      formatter.RenderToolLabel(LocalizedText, TextDirection, TextTrimming, TextFormat, TextAlign.DrawingContentAlignment, _font.FontSize.AsPixels, _font.WinFormsFontStyle, Location, Size, IsShared);
    }
    #endregion

    #region --- Common properties ---

    /// <summary>
    /// The text displayed in label.
    /// </summary>
    public LocalizedString LocalizedText
    {
      get { return _text; }
      set
      {
        var editOperation = new EditOperation<LocalizedString>(this, "LocalizedText", _text, value);
        _text = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// The location of the label
    /// </summary>
    public Point Location
    {
      get { return _bounds.Location; }
      set
      {
        var editOperation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
        _bounds.Location = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// The size of the label
    /// </summary>
    public Size Size
    {
      get { return _bounds.Size; }

      set
      {
        var editOperation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
        _bounds.Size = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// Direction the text string is displayed.
    /// </summary>
    public TextDir TextDirection
    {
      get { return _textDirection; }
      set
      {
        var editOperation = new EditOperation<TextDir>(this, "TextDirection", _textDirection, value);
        _textDirection = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// Behaviour when displayed text exceeds horizontal text width.
    /// </summary>
    public StringTrimming TextTrimming
    {
      get { return _stringFormat.Trimming; }
      set
      {
        // Unlike the other setters, this records no edit operation, only a change notification.
        _stringFormat.Trimming = value;
        SignalPropertyChanged("TextTrimming");
      }
    }

    /// <summary>
    /// StringFormat to be used for drawing text, e.g. for clipping, usage of hot keys.
    /// </summary>
    public OrientableLabel.StringFormats TextFormat
    {
      get { return (OrientableLabel.StringFormats)_stringFormat.FormatFlags; }
      set
      {
        _stringFormat.FormatFlags = (StringFormatFlags)value;
        SignalPropertyChanged("TextFormat");
      }
    }

    /// <summary>
    /// Alignment of text in text controls.
    /// </summary>
    public SerializableContentAlignment TextAlign
    {
      get { return _textAlign; }
      set
      {
        var editOperation = new EditOperation<SerializableContentAlignment>(this, "TextAlign", _textAlign, value);
        _textAlign = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// Font used for drawing of text.
    /// </summary>
    public SerializableFont Font
    {
      get { return _font; }
      set
      {
        // This uses NoValueMsgEditOperation for undo, unlike the plain EditOperation in the other
        // setters.
        var editOperation = new NoValueMsgEditOperation<SerializableFont>(this, "Font", _font, value);
        _font = value;
        SignalPropertyChanged(editOperation);
      }
    }

    /// <summary>
    /// Used to specify the text color of the ToolLabel.
    /// </summary>
    public SerializableColor TextColor
    {
      get { return _textColor; }
      set
      {
        var editOperation = new EditOperation<SerializableColor>(this, "TextColor", _textColor, value);
        _textColor = value;
        SignalPropertyChanged(editOperation);
      }
    }

    #endregion

    #region --- Common properties type helper ---

    /// <summary> Text direction </summary>
    public enum TextDir
    {
      /// <summary> Normal </summary>
      Normal,
      /// <summary> Upside down, rendered properly even if control is rotated 90°</summary>
      UpsideDown,
      /// <summary> Writing from left to right, control should be rotated 90° right </summary>
      Left,
      /// <summary> Writing from right to left, control should be rotated 90° left </summary>
      Right
    }

    #endregion

    #region --- Non serialized fields ---

    /// <summary>
    /// This maps each design-mode control to its two-way bindings. It is rebuilt through
    /// AddBindings and is never written by GetObjectData.
    /// </summary>
    private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

    #endregion

    #region --- Private serialized fields ---

    private TextDir _textDirection;
    private LocalizedString _text;
    /// <summary>
    /// The default label size is 100 by 23 at the origin.
    /// </summary>
    private Rectangle _bounds = new Rectangle(0, 0, 100, 23);
    private StringFormat _stringFormat = new StringFormat();
    private SerializableContentAlignment _textAlign = new SerializableContentAlignment();
    private SerializableFont _font = new SerializableFont();
    private SerializableColor _textColor = ToolLabel.TextColorDefault;

    #endregion

  }

  /// <summary>
  /// The standard ListView in .Net does not have Double-Buffering properties, this one does! :-))
  /// </summary>
  public class DoubleBufferedListview : System.Windows.Forms.ListView
  {
    private IContainer components;

    public DoubleBufferedListview()
    {
      InitializeComponent();

      // To reduce flickering with BackColor changes
      DoubleBuffered = true;
      // Double buffering plus transparent back color support reduce repaint flicker when BackColor
      // changes.
      SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      components = new Container();
    }
  }
}
