using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;

namespace Obtanix.ToolKit.Tool
{
    #region RunButton
    /// <summary>
    /// A Button that runs an existing URI/Process.
    /// </summary>
    [Designer(typeof(RunButtonDesigner))]
    public class RunButton : Button, IServiceProvider
    {
        #region Constants
        /// <summary>
        /// This HRESULT is compared against Win32Exception.NativeErrorCode, and a match only adds a
        /// separate trace line before the general failure message. The unchecked cast keeps the
        /// high bit, so the value is negative as an int.
        /// </summary>
        private const int NoBrowserErrorCode = unchecked((int)0x800401f5);

        /// <summary>The default color for the display object.</summary>
        public static readonly SerializableColor ForeColorDefault = new SerializableColor(Control.DefaultForeColor);
        /// <summary>The default color for the display object.</summary>
        public static readonly SerializableColor BackColorDefault = new SerializableColor(Control.DefaultBackColor);
        /// <summary>The default font size for the render object.</summary>
        public static readonly SerializableFontSize DefaultFontSize = new SerializableFontSize();
        #endregion

        #region Member Variables
        private LocalizedString _buttonText;
        private string _command;
        private string _commandArguments;
        #endregion

        #region Events
        /// <summary>
        /// Event is rased when the 'Command' property is changed.
        /// </summary>
        public event EventHandler CommandChanged;

        /// <summary>
        /// Event is raised when the 'CommandArguments' property is changed.
        /// </summary>
        public event EventHandler CommandArgumentsChanged;

        /// <summary>
        /// Event is raised when the 'ButtonText' property is changed.
        /// </summary>
        public event EventHandler ButtonTextChanged;

        /// <summary>
        /// Event is raised when the 'TextColor' property is changed.
        /// </summary>
        public event EventHandler TextColorChanged;

        /// <summary>
        /// Event is raised when the 'ButtonColor' property is changed.
        /// </summary>
        public event EventHandler ButtonColorChanged;

        /// <summary>
        /// Event is raised when the 'FontSize' property is changed.
        /// </summary>
        public event EventHandler FontSizeChanged;

        /// <summary>
        /// Event is raised when the 'Image' property is changed.
        /// </summary>
        public event EventHandler ImageChanged;
        #endregion

        #region Constructor
        /// <summary>
        /// Cnostructor
        /// </summary>
        public RunButton()
        {
            // This sets the default image and text layout before any property is assigned.
            InitializeComponent();

            Name = "RunButton";
        }
        #endregion

        #region Properties

        #region Data group
        /// <summary>
        /// The URI/Process to be run.
        /// </summary>
        [Category("Data")]
        [Description("URI/Process to be run.")]
        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Command
        {
            get { return _command; }
            set
            {
                _command = value;
                CommandChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Arguments associated with the Process if the Command type is Process.
        /// </summary>
        [Category("Data")]
        [Description("Process arguments (optional).")]
        [DisplayName("Command Arguments")]
        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string CommandArguments
        {
            get { return _commandArguments; }
            set
            {
                _commandArguments = value;
                CommandArgumentsChanged?.Invoke(this, new EventArgs());
            }
        }
        #endregion

        #region Appearance group
        /// <summary>
        /// Sets the text of the run button.
        /// </summary>
        [Category("Appearance")]
        [Description("Text for the button.")]
        [DisplayName("Button Text")]

        public LocalizedString ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;

                // This throws if ButtonText is set to null before any check, since ToString is
                // called on the value.
                if (string.IsNullOrEmpty(_buttonText.ToString()))
                {
                    // Since there is no text, center the image on the button
                    ImageAlign = ContentAlignment.MiddleCenter;
                }
                else
                {
                    // We now have a text, so put the image to the left of the text
                    ImageAlign = ContentAlignment.MiddleLeft;
                }

                // The Text shown on the control is a plain copy of the string at this moment. It
                // is not refreshed later if the localized string changes.
                Text = _buttonText.ToString();
                ButtonTextChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sets the text color of the button.
        /// </summary>
        [Category("Appearance")]
        [Description("Color of the button text.")]
        [DisplayName("Text Color")]
        [SystemColorName(KnownColor.ControlText)]
        public SerializableColor TextColor
        {
            // A new wrapper is built from ForeColor on every read, so the color is stored only
            // once, on the control.
            get { return new SerializableColor(ForeColor); }
            set
            {
                ForeColor = value.DrawingColor;
                TextColorChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sets the color of the button.
        /// </summary>
        [Category("Appearance")]
        [Description("Color of the button.")]
        [DisplayName("Button Color")]
        [SystemColorName(KnownColor.Control)]
        public SerializableColor ButtonColor
        {
            get { return new SerializableColor(BackColor); }
            set
            {
                BackColor = value.DrawingColor;
                ButtonColorChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets the font size for the text displayed on this button in points.
        /// </summary>
        /// <remarks>
        /// Since points can be fractional, this class's values can be fractional.  However fonts  do not support use fractional font sizes,
        /// so the font size of the button is rounded to the nearest achievable size.
        /// </remarks>
        [Category("Appearance")]
        [Description("The font point size for the text on the button.")]
        [DisplayName("Font Size")]
        public SerializableFontSize FontSize
        {
            // The size is reported in GDI font units so it can be compared with DefaultFontSize in
            // the same units.
            get { return new SerializableFontSize(Font.Size, SerializableFontSize.Units.GdiFontSize); }
            set
            {
                // Only the size changes, and the family is kept. Style and other font attributes
                // are not carried over to the new Font.
                Font = new Font(Font.FontFamily, value.AsPoints);
                FontSizeChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The designer calls this method by name to decide whether FontSize is written out. It is
        /// skipped when the size equals the default.
        /// </summary>
        private bool ShouldSerializeFontSize()
        {
            return !(new SerializableFontSize(Font.Size, SerializableFontSize.Units.GdiFontSize).Equals(DefaultFontSize));
        }

        /// <summary>
        /// The image that is displayed on the button.
        /// </summary>
        [Category("Appearance")]
        [Description("The image displayed on the button.")]
        [Editor(typeof(ImagePropertyEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public new Image Image
        {
            get { return base.Image; }
            set
            {
                base.Image = value;
                ImageChanged?.Invoke(this, new EventArgs());
            }
        }
        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// Overrides the Button OnClick method and runs Process.Start if a Command has been supplied.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClick(EventArgs e)
        {
            // Click handlers run first. The command runs afterwards, even if a handler has already
            // acted.
            base.OnClick(e);

            // An empty command makes the button a plain button, so no process is started.
            if (!string.IsNullOrEmpty(Command))
            {
                try
                {
                    // A file, program or web address is opened through the shell. Arguments apply
                    // only to programs and may be null.
                    Process.Start(Command, CommandArguments);
                }
                catch (Exception ex)
                {
                    // A missing browser registration gets an extra trace line, but the user still
                    // sees the same general message.
                    if (ex is System.ComponentModel.Win32Exception && ((System.ComponentModel.Win32Exception)ex).NativeErrorCode == NoBrowserErrorCode)
                    {
                        Trace.WriteLine("Browser isn't registered properly");
                    }
                    Trace.WriteLine(string.Format("Failed to execute command. Command: '{0}', CommandArguments: '{1}', Message: '{2}', \n{3}"
                        , Command, CommandArguments, ex.Message, ex.StackTrace));

                    // The details go only to the trace log. The message box points the user there
                    // instead of showing the exception.
                    MessageBox.Show("Failed to execute command.\n\nSelect 'Help' and then 'Diagnostic Log...'" +
                        " from the menu for details.",
                        Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }

        /// <summary>
        /// Returns a service from this object's container, usually a parent control.
        /// </summary>
        public object GetService(Type serviceType)
        {
            // Services come from the parent control. Without a parent, or with a parent that
            // provides no services, this returns null.
            System.IServiceProvider container = Parent as System.IServiceProvider;

            if (container == null)
            {
                return null;
            }

            return container.GetService(serviceType);
        }
        #endregion

        #region DISPOSABLE
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; 
        /// false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the container made in InitializeComponent is disposed here. The Image assigned
            // to the button is not disposed.
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ImageAlign = ContentAlignment.MiddleLeft;
            TextAlign = ContentAlignment.MiddleCenter;
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }
        #endregion
    }
    #endregion
}
