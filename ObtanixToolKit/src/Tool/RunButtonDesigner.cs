using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Tool
{
  /// <summary>
  /// Custom designer for run button control for Visual Studio
  /// </summary>
  internal class RunButtonDesigner : ShareableControlDesigner
  {
    /// <summary>
    /// Holds the designer action lists
    /// </summary>
    private DesignerActionListCollection _actionList;

    /// <summary>
    /// Initializes a new instance of the <see cref="RunButtonDesigner"/> class
    /// </summary>
    public RunButtonDesigner()
    {
    }

    /// <summary>
    /// Gets the designer action lists.
    /// </summary>
    public override DesignerActionListCollection ActionLists
    {
      get
      {
        // The action list is built once, on first access, and reused after that.
        if (this._actionList == null)
        {
          this._actionList = new DesignerActionListCollection();
          this._actionList.Add(new RunButtonActionList(this.Component));
        }

        return this._actionList;
      }
    }

    /// <summary>
    /// Initializes the designer with the specified component and disables drag and drop.
    /// </summary>
    /// <param name="component">The component to associate to the designer</param>
    public override void Initialize(IComponent component)
    {
      base.Initialize(component);
      // Drag and drop is turned off for this control in the designer.
      this.EnableDragDrop(false);
    }

    /// <summary>
    /// Changes the visibility of some properties
    /// </summary>
    /// <param name="properties">A dictionary containing the properties that want to be manipulated</param>
    protected override void PostFilterProperties(System.Collections.IDictionary properties)
    {
      // Only these properties stay visible in the property grid; all others are removed.
      string[] propertiesToPreserve = new string[] 
      {
        "ButtonText", "FontSize", "TextColor", "ButtonColor", "Image", "Location", "Size", "Height", "Width", "Top", "Left", "Command", "CommandArguments"
      };

      PropertyDescriptor[] oldPropertyDescriptors = new PropertyDescriptor[propertiesToPreserve.Length];

      for (int i = 0; i < propertiesToPreserve.Length; i++)
      {
        // A name the control does not expose gives null here, and null is then stored under that
        // name.
        oldPropertyDescriptors[i] = (PropertyDescriptor)properties[propertiesToPreserve[i]];
      }

      // The original descriptors are collected first because Clear removes them from the
      // dictionary.
      properties.Clear();

      for (int i = 0; i < propertiesToPreserve.Length; i++)
      {
        properties[propertiesToPreserve[i]] = oldPropertyDescriptors[i];
      }

      base.PostFilterProperties(properties);
    }

    /// <summary>
    /// Provides a collection of designer action items that are used to create the SmartTag panel for a component.
    /// </summary>
    private class RunButtonActionList : ShareableDesignerActionList
    {
      /// <summary>
      /// Reference to the run button control
      /// </summary>
      private RunButton _runButton;

      /// <summary>
      /// Initializes a new instance of the <see cref="RunButtonActionList"/> class.
      /// </summary>
      /// <param name="component">Reference to the run button control</param>
      public RunButtonActionList(IComponent component)
        : base(component)
      {
        this._runButton = component as RunButton;
      }

      /// <summary>
      /// Gets the Command.
      /// </summary>
      [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
      public string Command
      {
        get
        {
          return this._runButton.Command;
        }

        set
        {
          this._runButton.Command = value;
        }
      }

      /// <summary>
      /// Gets the CommandArguments.
      /// </summary>
      [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
      public string CommandArguments
      {
        get
        {
          return this._runButton.CommandArguments;
        }

        set
        {
          this._runButton.CommandArguments = value;
        }
      }

      /// <summary>
      /// Gets the ButtonText.
      /// </summary>
      [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
      public string ButtonText
      {
        get
        {
          // The smart tag edits the text as a plain string; setting it replaces any localization
          // index with a new, unindexed LocalizedString.
          return this._runButton.ButtonText.ToString();
        }

        set
        {
          this._runButton.ButtonText = new LocalizedString(value);
        }
      }

      /// <summary>
      /// Gets the ButtonColor.
      /// </summary>
      [SystemColorName(System.Drawing.KnownColor.Control)]
      public SerializableColor ButtonColor
      {
        get
        {
          return this._runButton.ButtonColor;
        }

        set
        {
          this._runButton.ButtonColor = value;
        }
      }

      /// <summary>
      /// Gets the TextColor.
      /// </summary>
      [SystemColorName(System.Drawing.KnownColor.ControlText)]
      public SerializableColor TextColor
      {
        get
        {
          return this._runButton.TextColor;
        }

        set
        {
          this._runButton.TextColor = value;
        }
      }

      /// <summary>
      /// Gets the font size in user interface units.
      /// </summary>
      public SerializableFontSize FontSize
      {
        get
        {
          return this._runButton.FontSize;
        }

        set
        {
          this._runButton.FontSize = value;
        }
      }
     
      /// <summary>
      /// Returns a collection of DesignerActionItem objects for building SmartTag panel.
      /// </summary>
      /// <returns>The DesignerActions for this task.</returns>
      public override DesignerActionItemCollection GetSortedActionItems()
      {
        DesignerActionItemCollection collection = new DesignerActionItemCollection();

        // Text that already has a localization index is not offered for direct editing, so the
        // translated entry is not overwritten.
        if (string.IsNullOrEmpty(this._runButton.ButtonText.LocalizationIndex))
        {
          collection.Add(new DesignerActionPropertyItem("ButtonText", "Button Text", "Appearance"));
        }

        collection.Add(new DesignerActionPropertyItem("FontSize", "Font Size", "Appearance"));
        collection.Add(new DesignerActionPropertyItem("TextColor", "Text Color", "Appearance"));
        collection.Add(new DesignerActionPropertyItem("ButtonColor", "Button Color", "Appearance"));
        collection.Add(new DesignerActionPropertyItem("Command", "Command", "Data"));
        collection.Add(new DesignerActionPropertyItem("CommandArguments", "Command Arguments", "Data"));
        // "ShareControl" must match the name of the public method in ShareableDesignerActionList,
        // since the action is found by name.
        collection.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));

        return collection;
      }
    }
  }
}
