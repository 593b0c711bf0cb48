using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using Point = System.Drawing.Point;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// This represents a generic array grid that can display an array of
    /// n dimensions based on the characteristics of the specified array
    /// object to the grid. The grid does not outline all items, instead
    /// the exterior of the grid's bounds define the outer-most edge of each
    /// outside grid line.
    /// </summary>
    public class ArrayGrid : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider,
                                     IDeviceAssociate
    {
        #region DEFINES ******************************************************

        /// <summary>
        /// The default cell height for the Array Grid.
        /// </summary>
        private const int DefaultRowHeight = 19;

        /// <summary>
        /// The default cell width for the array grid.
        /// </summary>
        private const int DefaultColumnWidth = 68;

        /// <summary>
        /// The smallest allowable width for a column.
        /// </summary>
        public const int MinimumColumnWidth = 18;

        #endregion

        #region MEMBERS ******************************************************

        /// <summary>
        /// The default highlight color.
        /// </summary>
        public static readonly SerializableColor HighlightDefaultColor = new SerializableColor(Color.LightSteelBlue);

        //Used for convienenc
        private int _numberOfColumns = 1;
        private int _numberOfRows = 1;

        //The width and height of each cell
        private float _columnWidth;
        private float _rowHeight;

        //The drawing pen and brush
        private readonly Pen _gridlinePen = new Pen(SystemColors.GrayText);
        private Brush _textBrush = SystemBrushes.WindowText;

        //The cell highlight color
        private SerializableColor _highlightColor = HighlightDefaultColor;

        //The array parameter the grid is configured for, and its name and device.
        private IArrayParameter _arrayParam;
        private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);

        //State variables
        private int _currentRow;
        private int _currentColumn;
        private CellSelectionRange _selectedCellRange;
        private CellReference[] _highlightCells;
        private bool _updateContinuously;
        private bool _valueHasChanged;
        private bool _editingWithDialog;

        //Draw a 3d border arround the grid
        private bool _draw3DBorder = true;

        //Flag that determines whether control is readonly
        private bool _readonly;

        //controls
        private TextBox _movableTextBox;
        private ToolTip _toolTip;
        private Label _iconLabel;
        private ContextMenu _contextMenu;
        private MenuItem _copyMenuItem;
        private MenuItem _pasteMenuItem;
        private MenuItem _selectAllMenuItem;
        private MenuItem _seperatorMenuItem;
        private MenuItem _editMenuItem;
        private IContainer _components;

        //Number format
        private NumberFormat _numberFormat = new NumberFormat();

        #endregion


        #region PUBLIC METHODS & PROPERTIES **********************************

        /// <summary>
        /// Instantiates an ArrayGrid with default properties.
        /// </summary>
        public ArrayGrid()
        {
            InitializeComponent();
            InitializeProperties();
        }

        #region IParameterDocumentUser Members

        /// <summary>
        /// Indicates this array view is compatible with the specified parameter document.
        /// </summary>
        /// <param name="paramDocument">the parameter document being acted on</param>
        /// <param name="pollingGroup">the polling group to use to add parameters to the monitoring list</param>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            Enabled = true;
            // Enabled is set first so an error state below still shows the icon on an enabled
            // control. SetInErrorState clears _arrayParam, so later handlers see no parameter.
            _arrayParam = paramDocument.GetArrayParameter(_toolParameterName.ParameterName);
            if (_arrayParam == null || _arrayParam.IsHidden)
            {
                //Disable the control with the proper error flags set.
                SetInErrorState("The array is not available from the device's application program.");
                return;
            }

            // The designer-set Rows x Columns must equal the device array length exactly.
            // Row-major indexing in GetValueIndex and DrawValues assumes this.
            if (_arrayParam.Size != (Rows*Columns))
            {
                SetInErrorState("The array size does not match the device's array size.");
                return;
            }

            BackColor = _arrayParam.IsWriteable ? SystemColors.Window : SystemColors.ControlLightLight;
            _draw3DBorder = _arrayParam.IsWriteable;
            ReadOnly = !_arrayParam.IsWriteable;

            // Subscription and polling are set up only through SecurityLevelChanged, so read
            // restriction is respected from the start.
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Called when the parameter is de-bound from the control.  This will remove
        /// the parameter from the polling group as well as de-register the event handlers
        /// </summary>
        /// <param name="pollingGroup">the polling group to use to remove the parameters from</param>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            // Handlers and polling are undone only when a parameter is bound. Dispose calls this
            // with NullParameterPollingGroup.Singleton.
            if (_arrayParam != null)
            {
                _arrayParam.ValueUpdated -= ArrayChanged;
                _arrayParam.RemoveFromPollingGroup(pollingGroup, this);
                _arrayParam = null;
            }

            // clear security icon
            _iconLabel.Visible = false;

            // Stops editing any potential text 
            _movableTextBox.Visible = false;
            _movableTextBox.ReadOnly = true;
            _highlightCells = null;
            _selectedCellRange = null;
            ContextMenu = null;

            Enabled = false;
        }

        /// <summary>
        /// Indicates the security level has either changed or was just initialized. This will update the readonly state
        /// of the user control based on the user's security access level and register (or de-register) for change notifications
        /// and the polling group.
        /// </summary>
        /// <param name="pollingGroup">the polling group for the specified connection type</param>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_arrayParam == null)
            {
                return;
            }

            // Read-restricted arrays are unsubscribed and dropped from polling, and the editor and
            // selection are cleared so no values stay visible or editable.
            if (_arrayParam.IsReadRestricted)
            {
                _arrayParam.ValueUpdated -= ArrayChanged;
                _arrayParam.RemoveFromPollingGroup(pollingGroup, this);
                ShowIcon(1,
                         "The current security level does not allow read access to these values.");
                _movableTextBox.Visible = false;
                _selectedCellRange = null;
            }
            else
            {
                ShowIcon(-1, string.Empty);
                _arrayParam.ValueUpdated -= ArrayChanged;
                _arrayParam.ValueUpdated += ArrayChanged;
                // With continuous update the parameter is polled. Otherwise one read is requested,
                // and ArrayChanged repaints when it arrives.
                if (_updateContinuously)
                {
                    _arrayParam.AddToPollingGroup(pollingGroup, this);
                }
                else
                {
                    _arrayParam.UpdateValue();
                }
            }

            // The context menu is offered only when the grid is writable and readable. Paste
            // additionally needs write access.
            ContextMenu = ReadOnly || _arrayParam.IsReadRestricted ? null : _contextMenu;

            _pasteMenuItem.Enabled = !_arrayParam.IsWriteRestricted;
        }

        // For IParameterDocumentUserRegistry user
        public void Register(ParameterDocumentUserRegistry registrationService,
                             ParameterDocumentUserRegistry.PollingGroupProviderDelegate
                                 pollingGroupProvider)
        {
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
        }

        /// <summary>
        /// Commits whatever value may be in the textbox.
        /// </summary>
        /// <returns>returns true if the value was committed, false otherwise</returns>
        public bool CommitValue()
        {
            return DoCommitAction();
        }

        /// <summary>
        /// Sets the control in an error state.
        /// </summary>
        /// <param name="error">the error to display</param>
        private void SetInErrorState(string error)
        {
            // Clearing the parameter makes every handler that checks _arrayParam treat the grid as
            // unbound.
            _arrayParam = null;
            ShowIcon(0, error);
            ReadOnly = true;
        }

        /// <summary>
        /// Called when the array value is being updated asynchronously.
        /// </summary>
        /// <param name="parameter">the parameter being updated</param>
        private void ArrayChanged(IUpdateValue parameter)
        {
            if (_arrayParam == null)
            {
                return;
            }

            // When the value is unavailable the grid is forced read-only but _readonly is kept, so
            // it returns to its configured state once a value arrives.
            if (!_arrayParam.IsValued)
            {
                ShowIcon(0, "Value Unavailable");
                bool configuredReadOnly = _readonly;
                ReadOnly = true;
                _readonly = configuredReadOnly;
            }
            else
            {
                ReadOnly = _readonly;
            }

            Invalidate();
        }

        #endregion

        /// <summary>
        /// Cleans uo the grid.
        /// </summary>
        /// <param name="disposing">true if this object is being disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed && disposing)
            {
                ParametersUnavailable(NullParameterPollingGroup.Singleton);

                if (_components != null)
                {
                    _components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is called by the Windows form designer.  It initializes
        /// the contents of this ArrayGrid.
        /// </summary>
        private void InitializeComponent()
        {
            _movableTextBox = new TextBox();
            _contextMenu = new ContextMenu();
            _copyMenuItem = new MenuItem();
            _pasteMenuItem = new MenuItem();
            _seperatorMenuItem = new MenuItem();
            _selectAllMenuItem = new MenuItem();
            _editMenuItem = new MenuItem();

            //
            //movableTextBox
            //
            _movableTextBox.Location = new Point(0, 0);
            _movableTextBox.Name = "_movableTextBox";
            _movableTextBox.TabIndex = 0;
            _movableTextBox.Text = string.Empty;

            //
            //contextMenu
            //
            _contextMenu.MenuItems.AddRange(new[]
                {_copyMenuItem, _pasteMenuItem, _editMenuItem, _seperatorMenuItem, _selectAllMenuItem});
            _contextMenu.Popup += _contextMenu_Popup;

            //copyMenuItem
            _copyMenuItem.Index = 0;
            _copyMenuItem.Shortcut = Shortcut.CtrlC;
            _copyMenuItem.ShowShortcut = false;
            _copyMenuItem.Text = "Copy";
            _copyMenuItem.Click += _copyMenuItem_Click;

            //pasteMenuItem
            _pasteMenuItem.Enabled = false;
            _pasteMenuItem.Index = 1;
            _pasteMenuItem.Shortcut = Shortcut.CtrlV;
            _pasteMenuItem.ShowShortcut = false;
            _pasteMenuItem.Text = "Paste";
            _pasteMenuItem.Click += _pasteMenuItem_Click;

            //editMenuItem
            _editMenuItem.Index = 2;
            _editMenuItem.Shortcut = Shortcut.CtrlE;
            _editMenuItem.ShowShortcut = false;
            _editMenuItem.Text = "Edit";
            _editMenuItem.Click += _editMenuItem_Click;

            //seperator
            _seperatorMenuItem.Index = 3;
            _seperatorMenuItem.Text = "-";

            //selectAllMenuItem
            _selectAllMenuItem.Index = 4;
            _selectAllMenuItem.Shortcut = Shortcut.CtrlA;
            _selectAllMenuItem.ShowShortcut = false;
            _selectAllMenuItem.Text = "Select All";
            _selectAllMenuItem.Click += _selectAllMenuItem_Click;

            //
            //ArrayGrid
            //
            BackColor = SystemColors.Window;
            Enabled = false;
            Name = "ArrayGrid";
            Size = new Size(150, 112);
        }

        /// <summary>
        /// Initializes the various properties of this array grid.
        /// </summary>
        private void InitializeProperties()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer,
                     true);
            ResizeRedraw = true;

            InitializeMovableTextBox();
            InitializeSecurityComponents();
        }

        /// <summary>
        /// Gets or sets the number of rows in this array grid.
        /// </summary>
        public int Rows
        {
            get { return _numberOfRows; }
            set
            {
                _numberOfRows = value;

                // Setting Rows resizes the control to whole default rows plus the 3D border on
                // both sides. Example: 5 rows with a 2-pixel border gives 4 + 5*19 = 99.
                Height = SystemInformation.Border3DSize.Height*2 + _numberOfRows*DefaultRowHeight;

                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the number of columns in this array grid.
        /// </summary>
        public int Columns
        {
            get { return _numberOfColumns; }
            set
            {
                _numberOfColumns = value;

                // Setting Columns resizes the control the same way. Example: 3 columns with a
                // 2-pixel border gives 4 + 3*68 = 208.
                Width = SystemInformation.Border3DSize.Width*2 + _numberOfColumns*DefaultColumnWidth;

                Invalidate();
            }
        }

        /// <summary>
        /// The color of the lines that separate cells.
        /// </summary>
        public Color GridLineColor
        {
            get { return _gridlinePen.Color; }
            set
            {
                _gridlinePen.Color = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The color to use when highlighting cells in the grid.
        /// </summary>
        public SerializableColor HighlightColor
        {
            get { return _highlightColor; }
            set
            {
                _highlightColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Determines (when set to true) whether this array grid is enabled or not.
        /// </summary>
        public new bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                BackColor = base.Enabled ? SystemColors.Window : SystemColors.Control;

                try
                {
                    // A gray brush is created for the disabled state. SystemBrushes.WindowText is
                    // a shared system brush.
                    _textBrush = base.Enabled
                                     ? SystemBrushes.WindowText
                                     : new SolidBrush(SystemColors.GrayText);
                }
                catch (ExternalException)
                {
                    // No Exception Handling
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets whether this grid is readonly (when true).
        /// </summary>
        public bool ReadOnly
        {
            get { return _readonly; }
            set
            {
                _readonly = value;
                // The edit box is writable only with a bound, valued parameter, whatever _readonly
                // says.
                _movableTextBox.ReadOnly = _arrayParam != null && _arrayParam.IsValued ? _readonly : true;
                ContextMenu = _readonly ? null : _contextMenu;
                Invalidate();
            }
        }

        /// <summary>
        /// Determines whether this array grid should continuously update as the
        /// user changes the value of a particular cell or if the grid should
        /// update only when the value is committed.
        /// </summary>
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set { _updateContinuously = value; }
        }

        /// <summary>
        /// The number format for each item.
        /// </summary>
        public NumberFormat NumberFormat
        {
            get { return _numberFormat; }
            set
            {
                _numberFormat = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the name of the device this instance is associated with.
        /// </summary>
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set { _toolParameterName.DeviceName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the parameter this instance is associated with.
        /// </summary>
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set { _toolParameterName.ParameterName = value; }
        }

        /// <summary>
        /// Sets the cells that need to be highlighted.
        /// </summary>
        [Browsable(false)]
        public CellReference[] HighlightCells
        {
            set
            {
                _highlightCells = value;
                Invalidate();
            }
        }

        #endregion
        #region GRAPHIC METHODS AND PROPERTIES *******************************

        /// <summary>
        /// Initializes the movable text box and its location.
        /// </summary>
        private void InitializeMovableTextBox()
        {
            SuspendLayout();
            _movableTextBox.AutoSize = false;
            _movableTextBox.BorderStyle = BorderStyle.None;
            _movableTextBox.Location = new Point(17, 17);
            _movableTextBox.Name = "_movableTextBox";
            _movableTextBox.Size = new Size(100, 20);
            _movableTextBox.TabIndex = 0;
            _movableTextBox.Text = string.Empty;
            _movableTextBox.TextAlign = HorizontalAlignment.Right;
            _movableTextBox.Visible = false;
			_movableTextBox.WordWrap = false;
			
            //Attach to the events
            _movableTextBox.KeyPress += MovableTextBox_KeyPress;
            _movableTextBox.Validating += MovableTextBox_Validating;
			_movableTextBox.Leave += MovableTextBox_Leave;

            //Add the text box and resume the layout
            Controls.Add(_movableTextBox);
            ResumeLayout(false);
        }

        /// <summary>
        /// Initializes the controls required for security.
        /// </summary>
        private void InitializeSecurityComponents()
        {
            if (_components == null)
            {
                _components = new Container();
            }

            _iconLabel = new Label();
            _toolTip = new ToolTip(_components);
            SuspendLayout();

            _toolTip.ShowAlways = true;
            Enabled = true;

            _iconLabel.ImageList = ComponentImageList.Singleton;
            _iconLabel.Location = new Point(SystemInformation.Border3DSize.Width,
                                            SystemInformation.Border3DSize.Height);
            _iconLabel.Name = "_iconLabel";
            _iconLabel.Size = new Size(16, 16);
            _iconLabel.Visible = false;

            Controls.Add(_iconLabel);
            ResumeLayout(false);
        }

        /// <summary>
        /// This is a delegate for an invoke call.
        /// </summary>
        /// <returns>true when the invoke call is successful</returns>
        private delegate bool ValuesUpdatedDelegate();

        /// <summary>
        /// Overridden onPaint method. This method draws the grid partitions
        /// as well as all the array values in the specified array object
        /// to this instance of an array grid.
        /// </summary>
        /// <param name="pe">the paint event args</param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // Cell size is recomputed on every paint from the current client size, so drawing,
            // hit-testing and the edit box all follow resizes. Example: Width 150 with a 2-pixel
            // 3D border and 2 columns gives (150 - 4) / 2 = 73 per column. Rows and Columns must
            // be at least 1 or this divides by zero.
            _columnWidth = (Width - SystemInformation.Border3DSize.Width*2)/(float) _numberOfColumns;
            _rowHeight = (Height - SystemInformation.Border3DSize.Height*2)/(float) _numberOfRows;

            // The order is highlights, grid lines, selection, then values, so text is drawn above
            // every fill.
            DrawHighlightedCells(pe.Graphics);
            DrawGrid(pe.Graphics);
            if (!ReadOnly)
            {
                DrawSelectedCells(pe.Graphics);
            }

            DrawValues(pe.Graphics);

            base.OnPaint(pe);
        }

        /// <summary>
        /// Draws the cells that are highlighted.
        /// </summary>
        /// <param name="graphics">the graphics object</param>
        private void DrawHighlightedCells(Graphics graphics)
        {
            if (_highlightCells == null)
            {
                return;
            }

            Brush hightlightCellBrush = new SolidBrush(_highlightColor.DrawingColor);
            foreach (CellReference item in _highlightCells)
            {
                // Highlight references outside the current rows and columns are skipped, so a
                // stale set survives a Rows or Columns change.
                if ((item.Column >= _numberOfColumns) || (item.Column < 0) || (item.Row >= _numberOfRows) ||
                    (item.Row < 0))
                {
                    //this is an invalid cell ID... do not attempt to draw.
                    continue;
                }

                // The x edges are ceiled per column so neighbouring fills meet without gaps at
                // fractional widths, and they line up with the grid lines.
                graphics.FillRectangle(hightlightCellBrush,
                                       (int) Math.Ceiling(item.Column*_columnWidth) +
                                       SystemInformation.Border3DSize.Width,
                                       item.Row*_rowHeight + SystemInformation.Border3DSize.Height,
                                       (int) Math.Ceiling((item.Column + 1)*_columnWidth) -
                                       (int) Math.Ceiling(item.Column*_columnWidth),
                                       _rowHeight);
            }

            hightlightCellBrush.Dispose();
            hightlightCellBrush = null;
        }

        /// <summary>
        /// Draws the block of selected cells.
        /// </summary>
        /// <param name="graphics">the current graphics object</param>
        private void DrawSelectedCells(Graphics graphics)
        {
            if (_selectedCellRange == null)
            {
                return;
            }

            // The selection fill is a desaturated system highlight color. Near-black or near-white
            // results are set to brightness 0.66, and results under 0.3 luminance are brightened,
            // so text stays readable.
            var selectionColor = ColorUtil.ModifySaturation(SystemColors.Highlight, 0.33333);
            if ((ColorUtil.RGB_to_HSL(selectionColor).Luminance < 0.1) ||
                (ColorUtil.RGB_to_HSL(selectionColor).Luminance > 0.95))
            {
                //darken the color only if its too close to white
                selectionColor = ColorUtil.SetBrightness(selectionColor, 0.66);
            }
            else if (ColorUtil.RGB_to_HSL(selectionColor).Luminance < 0.3)
            {
                //lighten a color that is rediculously dark
                selectionColor = ColorUtil.ModifyBrightness(selectionColor, 2.9);
            }

            Brush hightlightCellBrush = new SolidBrush(selectionColor);
            Pen selectedBorderPen = new Pen(Color.Black, 3);
            var cellRange = new RectangleF(_selectedCellRange.LeftUpper.Column*_columnWidth +
                                                   SystemInformation.Border3DSize.Width,
                                                   _selectedCellRange.LeftUpper.Row*_rowHeight +
                                                   SystemInformation.Border3DSize.Height,
                                                   (_selectedCellRange.RightLower.Column -
                                                    _selectedCellRange.LeftUpper.Column)*_columnWidth + _columnWidth,
                                                   (_selectedCellRange.RightLower.Row -
                                                    _selectedCellRange.LeftUpper.Row)*_rowHeight + _rowHeight);

            // A single cell gets only the border. A block is filled and the grid lines are drawn
            // again over the fill.
            if ((_selectedCellRange.LeftUpper.Row != _selectedCellRange.RightLower.Row) ||
                (_selectedCellRange.LeftUpper.Column != _selectedCellRange.RightLower.Column))
            {
                //Only highlight if more than one item is selected...also cache to continue 
                // drawing with some separation with opaque color
                graphics.FillRectangle(hightlightCellBrush, cellRange);
                DrawGrid(graphics);
            }

            //Draw a border around the entire selection 
            graphics.DrawRectangle(selectedBorderPen, Rectangle.Ceiling(cellRange));

            selectedBorderPen.Dispose();
            selectedBorderPen = null;

            //Dispose of the brush
            hightlightCellBrush.Dispose();
            hightlightCellBrush = null;
        }

        /// <summary>
        /// Draws the grid partitions of this array grid.
        /// </summary>
        /// <param name="graphics">the current graphics object</param>
        private void DrawGrid(Graphics graphics)
        {
            //now draw the column lines
            for (int verticalLines = 1;
                 verticalLines < (int) (Width/_columnWidth);
                 verticalLines++)
            {
                graphics.DrawLine(_gridlinePen,
                                  (int) Math.Ceiling(verticalLines*_columnWidth) + SystemInformation.Border3DSize.Width,
                                  SystemInformation.Border3DSize.Height - 1,
                                  (int) Math.Ceiling(verticalLines*_columnWidth) + SystemInformation.Border3DSize.Width,
                                  Height - SystemInformation.Border3DSize.Height + 1);
            }

            for (int horizontalLines = 1;
                 horizontalLines < (int) (Height/_rowHeight);
                 horizontalLines++)
            {
                graphics.DrawLine(_gridlinePen, 0,
                                  horizontalLines*_rowHeight + SystemInformation.Border3DSize.Height, Width -
                                                                                                      SystemInformation
                                                                                                          .Border3DSize
                                                                                                          .Width,
                                  horizontalLines*_rowHeight + SystemInformation.Border3DSize.Height);
            }

            if (_draw3DBorder)
            {
                ControlPaint.DrawBorder3D(graphics, ClientRectangle, Border3DStyle.Sunken);
            }
            else
            {
                ControlPaint.DrawBorder(graphics, ClientRectangle, _gridlinePen.Color, ButtonBorderStyle.Solid);
            }
        }

        /// <summary>
        /// Draws the specified text in the specified cell.
        /// </summary>
        /// <param name="graphics">the graphics object</param>
        /// <param name="text">the text to draw</param>
        /// <param name="row">the row to draw the text into</param>
        /// <param name="column">the column to draw the text into</param>
        private void DrawCellText(Graphics graphics, string text, int row, int column)
        {
            Font textFont = DefaultFont;

            var textFormat = new StringFormat(StringFormatFlags.NoWrap);
            textFormat.Trimming = StringTrimming.EllipsisCharacter;

            SizeF textSize = graphics.MeasureString(text, textFont);
            // Text is right-aligned in the cell and clipped to the column width, with an ellipsis
            // when trimmed.
            var maxTextWidth = (int) Math.Min(Math.Ceiling(textSize.Width), Math.Ceiling(_columnWidth));
            var textX = (float) Math.Ceiling((column + 1)*_columnWidth) - maxTextWidth
                        + SystemInformation.Border3DSize.Width;

            var textY = (float) Math.Ceiling((row*_rowHeight) + ((_rowHeight - textSize.Height)/2f))
                        + SystemInformation.Border3DSize.Height;

            var measureRect = new RectangleF(textX, textY,
                                             maxTextWidth, _rowHeight);

            graphics.DrawString(text, textFont, _textBrush, measureRect, textFormat);
        }

        /// <summary>
        /// Draws the values of the array items in each cell of the array grid.
        /// </summary>
        /// <param name="graphics">the graphics object</param>
        private void DrawValues(Graphics graphics)
        {
            if ((_arrayParam == null) || !_arrayParam.IsValued || _arrayParam.IsReadRestricted)
            {
                return;
            }

            // Any icon from an earlier failed or restricted state is hidden once values can be
            // drawn.
            _iconLabel.Visible = false;

            uint paramIndex = 0;

            for (int currentRow = 0; currentRow < _numberOfRows; currentRow++)
            {
                for (int currentColumn = 0; currentColumn < _numberOfColumns; currentColumn++)
                {
                    // Values are read in row-major order, matching GetValueIndex.
                    DrawCellText(graphics, _arrayParam.GetValue(paramIndex, _numberFormat.ToString(), CultureInfo.CurrentCulture), currentRow,
                                 currentColumn);
                    paramIndex++;
                }
            }
        }

        #endregion
        #region USER ACTIONS *************************************************

        /// <summary>
        /// Reports back the column number when an x-coordinate value is specified.
        /// </summary>
        /// <param name="xCoordinate">the x-coordinate</param>
        /// <returns>the specified column number</returns>
        private int GetColumn(int xCoordinate)
        {
            // The hit-test uses ceiling minus one, so an x exactly on a boundary maps to the cell
            // on its left, and x = 0 clamps to column 0. Example: width 73, x = 146 gives ceil(2)
            // - 1 = 1. The last column absorbs anything past the end. The border offset is not
            // subtracted here.
            int editColumn = (int) Math.Max(0, Math.Ceiling((xCoordinate/_columnWidth)) - 1);
            if (editColumn >= _numberOfColumns)
            {
                editColumn = _numberOfColumns - 1;
            }

            return editColumn;
        }

        /// <summary>
        /// Reports back the row number when a y-coordinate value is specified.
        /// </summary>
        /// <param name="yCoordinate">the y-coordinate</param>
        /// <returns>the specified row number</returns>
        private int GetRow(int yCoordinate)
        {
            var editRow = (int) Math.Max(0, Math.Ceiling((yCoordinate/_rowHeight)) - 1);
            if (editRow >= _numberOfRows)
            {
                editRow = _numberOfRows - 1;
            }

            return editRow;
        }

        /// <summary>
        /// Gets the value's index based on the current grid coordinates.
        /// </summary>
        /// <returns>the current index value</returns>
        private uint GetCurrentIndex()
        {
            return GetValueIndex(_currentRow, _currentColumn);
        }

        /// <summary>
        /// Gets the array index based on the specified row and column.
        /// </summary>
        /// <param name="row">the row to use</param>
        /// <param name="column">the column to use</param>
        /// <returns>the index into an array</returns>
        private uint GetValueIndex(int row, int column)
        {
            // Cells are stored row-major. Example: 4 columns, row 2, column 3 gives 2*4 + 3 = 11.
            // Negative inputs would wrap on the cast to uint.
            return (uint)(row * _numberOfColumns + column);
        }



        /// <summary>
        ///Tests the value to see if its within range and whether its a valid array value
        /// </summary>
        /// <param name="valueIndex">the index of the array item to test</param>
        /// <param name="value">the value to check</param>
        /// <returns>true if the value is valid, false otherwise</returns>
        private bool IsValidValue(uint valueIndex, TextValue value)
        {
            if (!_arrayParam.IsValidValue(valueIndex, value))
            {
                MessageBox.Show(
                    "The value " + value + " is either invalid, incomplete, or out of range. \n\nRange: " +
                    _arrayParam.GetWriteConstraintString(valueIndex, _numberFormat.ToString(), CultureInfo.CurrentCulture),
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Called to request writing a value to its associated device.
        /// </summary>
        /// <returns>true if the value is committed</returns>
        private bool DoCommitAction()
        {
            // Nothing typed, or no parameter bound, counts as a successful commit so callers can
            // hide the edit box.
            if (!_valueHasChanged || _arrayParam == null)
            {
                return true;
            }

            // The flag is cleared before validation, so a rejected value is not committed again
            // unless the user types more.
            _valueHasChanged = false;

            if (!IsValidValue(GetCurrentIndex(), new TextValue(_movableTextBox.Text, CultureInfo.CurrentCulture)))
            {
                _movableTextBox.Undo();
                _movableTextBox.SelectAll();
                return false;
            }

            try
            {
                // The write is asynchronous. A failure reported later reaches WriteFinished, which
                // repaints from the device value.
                _arrayParam.WriteValues(GetCurrentIndex(), new[] { new TextValue(_movableTextBox.Text, CultureInfo.CurrentCulture) },
                                        WriteFinished, null);
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Value edit failed: {0}", e.Message));
                MessageBox.Show(e.Message, "Edit failed", MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);

                _movableTextBox.Undo();
                _movableTextBox.SelectAll();
                return false;
            }
        }

        /// <summary>
        /// Sets the location of the movable text box.
        /// </summary>
        private void SetMovableTextBoxBounds()
        {
            //Account for some extra indentation to account for 3d border being hidden behind the movable textbox
            _movableTextBox.Left = (int) (Math.Ceiling(_currentColumn*_columnWidth) + SystemInformation.Border3DSize.Width
                                          + _gridlinePen.Width + 1);

            //Width is the reverse, account for some extra indentation to allow for the reduced width of the movable
            //textbox also to account for the 3D border being hidden underneath the grid.
            _movableTextBox.Width = (int) (Math.Ceiling(_columnWidth) - SystemInformation.Border3DSize.Width - 1);

            //Set the height to the control's preferred height if its smaller than the cell's height else default to the
            //cell's height.
            _movableTextBox.Height = _rowHeight < _movableTextBox.PreferredHeight
                                         ? (int) Math.Round(_rowHeight)
                                         : _movableTextBox.PreferredHeight;

            //vertical center with the cell's height
            _movableTextBox.Top = (int) Math.Round(_currentRow*_rowHeight +
                                                   ((_rowHeight - _movableTextBox.Height)/2)) +
                                  SystemInformation.Border3DSize.Height;

            // One pixel is taken off when the box would reach the next column's grid line.
            if (_movableTextBox.Right >= (int) Math.Ceiling((_currentColumn + 1)*_columnWidth))
            {
                _movableTextBox.Width--;
            }
        }

        /// <summary>
        /// Initializes the movable text box to move into the desired active cell in the table, which the user can 
        /// edit and commit to modyfing a particular array index's value.
        /// </summary>
        private void SetupMovableTextBox()
        {
            //don't show the edit box when array isn't valued
            if (!Enabled || _arrayParam == null || !_arrayParam.IsValued || _arrayParam.IsReadRestricted
                || ReadOnly)
            {
                return;
            }

            //Set the location of the edit box.
            _movableTextBox.Visible = false;
            SetMovableTextBoxBounds();
            _movableTextBox.Text = _arrayParam.GetValue(GetCurrentIndex(), _numberFormat.ToString(), CultureInfo.CurrentCulture);
            _movableTextBox.BackColor = SystemColors.Window;
            // The edit box takes the highlight color only when that color is opaque and the
            // current cell is highlighted.
            if (_highlightCells != null && _highlightColor.IsOpaque)
            {
                foreach (CellReference item in _highlightCells)
                {
                    if ((item.Row == _currentRow) && (item.Column == _currentColumn))
                    {
                        _movableTextBox.BackColor = HighlightColor.DrawingColor;
                        break;
                    }
                }
            }
            _movableTextBox.Visible = true;
            _movableTextBox.Focus();
        }

        /// <summary>
        /// Shows the icon with the specified tool tip in the top-left corner of the control.  An
        /// index of -1 shows no image.
        /// </summary>
        /// <param name="imageIndex">the image index</param>
        /// <param name="toolTip">the tool tip to show</param>
        private void ShowIcon(int imageIndex, string toolTip)
        {
            _iconLabel.ImageIndex = imageIndex;
            _iconLabel.Visible = true;

            _toolTip.SetToolTip(_iconLabel, toolTip);
            _toolTip.Active = true;
        }

        #endregion
        #region SELECT METHODS AND PROPERTIES ********************************

        /// <summary>
        /// This is a shortcut for selecting a single cell.
        /// </summary>
        /// <param name="row">the row of the cell to select</param>
        /// <param name="column">the column of the cell to select</param>
        private void SelectCell(int row, int column)
        {
            SelectCellRange(row, column, row, column);
        }

        /// <summary>
        /// This selects a range of values in the specified rows and columns.
        /// </summary>
        /// <param name="startRow">the first row in the range</param>
        /// <param name="startColumn">the first column in the range</param>
        /// <param name="endRow">the last row in the range</param>
        /// <param name="endColumn">the last column in the range</param>
        private void SelectCellRange(int startRow,
                                     int startColumn,
                                     int endRow,
                                     int endColumn)
        {
            //Don't respond to clicks unless enabled, not updating, valued and not restricted
            if (!Enabled || _arrayParam == null || !_arrayParam.IsValued || _arrayParam.IsReadRestricted
                || ReadOnly)
            {
                return;
            }

            Focus();

            _currentRow = startRow;
            _currentColumn = startColumn;

            // A one-cell selection uses the single-reference constructor. Otherwise the start cell
            // is the anchor and the end cell the moving corner.
            if ((startRow == endRow) && (startColumn == endColumn))
            {
                _selectedCellRange = new CellSelectionRange(new CellReference(startRow, startColumn));
            }
            else
            {
                _selectedCellRange = new CellSelectionRange(new CellReference(startRow, startColumn),
                                                            new CellReference(endRow, endColumn));
            }

            var writeConstraintChangeService =
                (IWriteConstraintChangeService) GetService(typeof(IWriteConstraintChangeService));
            // The write range of the anchor cell is published to any parent that provides the
            // service.
            if (writeConstraintChangeService != null && _arrayParam != null && _arrayParam.IsValued)
            {
                writeConstraintChangeService.WriteConstraintChanged(
                    _arrayParam.GetWriteConstraintString(GetCurrentIndex(), _numberFormat.ToString(), CultureInfo.CurrentCulture));
            }

            Invalidate();
        }

        /// <summary>
        /// Clears the write constraint string from the write constraint change service.
        /// </summary>
        private void ClearWriteConstraintString()
        {
            var writeConstraintChangeService =
                (IWriteConstraintChangeService) GetService(typeof(IWriteConstraintChangeService));
            if (writeConstraintChangeService != null)
            {
                writeConstraintChangeService.WriteConstraintChanged(string.Empty);
            }
        }

        /// <summary>
        /// Called when the mouse has been double clicked to select an item.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);

            // Double-click edits only writable, readable, editable arrays. A pending edit is
            // committed before the box moves.
            if (_arrayParam == null || !_arrayParam.IsWriteable || _arrayParam.IsReadRestricted
                || ReadOnly)
            {
                return;
            }

            DoCommitAction();

            SetupMovableTextBox();
        }

        /// <summary>
        /// Called when the mouse is down somewhere in the control.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (_arrayParam == null || _arrayParam.IsReadRestricted || ReadOnly)
            {
                return;
            }

            // The cursor position is read from MousePosition and turned into client coordinates
            // rather than taken from e.
            var position = PointToClient(new Point(MousePosition.X, MousePosition.Y));
            int currentRow = GetRow(position.Y);
            int currentColumn = GetColumn(position.X);

            //Return attempts to select a cell that is already selected, so that the context menu doesnt change highlighted selection
            // for more flexible actions through the cut/paste/select-all context menu.
            if (e.Button == MouseButtons.Right &&
                (_selectedCellRange != null && currentRow >= _selectedCellRange.LeftUpper.Row &&
                 currentRow <= _selectedCellRange.RightLower.Row &&
                 currentColumn >= _selectedCellRange.LeftUpper.Column &&
                 currentColumn <= _selectedCellRange.RightLower.Column))
            {
                return;
            }

            if (_movableTextBox.Visible)
            {
                DoCommitAction();
                _movableTextBox.Visible = false;
            }

            // Shift-click extends from the anchor cell to the clicked cell. Otherwise one cell is
            // selected and becomes the new anchor.
            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                SelectCellRange(_currentRow, _currentColumn, currentRow, currentColumn);
            }
            else
            {
                SelectCell(currentRow, currentColumn);
            }
        }

        /// <summary>
        /// Called when the mouse is moved somewhere in the control.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.Button == MouseButtons.Left)
            {
                // Left-drag keeps the anchor and moves the far corner to the cell under the
                // cursor.
                SelectCellRange(_currentRow, _currentColumn, GetRow(e.Y), GetColumn(e.X));
            }
        }

        /// <summary>
        /// Called when the arrow keys are pressed while user is holding shift, this acts on any shift key acceration on the 
        /// UI, and allows one to select more than one cell.
        /// </summary>
        /// <param name="e">the key event args</param>
        private void DoShiftKeyAction(KeyEventArgs e)
        {
            if (_selectedCellRange == null)
            {
                return;
            }

            // Bounds are checked against the selection's outer edges, while the moved corner is
            // SelectionEnd. The anchor stays at _currentRow/_currentColumn.
            if (e.KeyCode == Keys.Down && _selectedCellRange.RightLower.Row < Rows - 1)
            {
                SelectCellRange(_currentRow, _currentColumn, _selectedCellRange.SelectionEnd.Row + 1,
                                _selectedCellRange.SelectionEnd.Column);
            }

            if (e.KeyCode == Keys.Up && _selectedCellRange.LeftUpper.Row > 0)
            {
                SelectCellRange(_currentRow, _currentColumn, _selectedCellRange.SelectionEnd.Row - 1,
                                _selectedCellRange.SelectionEnd.Column);
            }

            if (e.KeyCode == Keys.Right && _selectedCellRange.RightLower.Column < Columns - 1)
            {
                SelectCellRange(_currentRow, _currentColumn, _selectedCellRange.SelectionEnd.Row,
                                _selectedCellRange.SelectionEnd.Column + 1);
            }

            if (e.KeyCode == Keys.Left && _selectedCellRange.LeftUpper.Column > 0)
            {
                SelectCellRange(_currentRow, _currentColumn, _selectedCellRange.SelectionEnd.Row,
                                _selectedCellRange.SelectionEnd.Column - 1);
            }

            if (e.Control)
            {
                // With Ctrl+Shift, Oemplus and D8 are the keys that produce '+' and '*' on a
                // common layout. They open the edit dialog with that operator.
                if (e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.D8)
                {
                    ShowEditDialog(e);
                }
            }
        }

        /// <summary>
        /// Called when a key is pressed down while the control has focus
        /// </summary>
        /// <param name="e">the key event args</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Shift combinations are handled only by DoShiftKeyAction, which extends the
            // selection, so plain-arrow movement below is skipped.
            if (e.Shift)
            {
                DoShiftKeyAction(e);
                return;
            }

            if (e.KeyCode == Keys.Down && _currentRow < Rows - 1)
            {
                SelectCell(++_currentRow, _currentColumn);
            }
            else if (e.KeyCode == Keys.Up && _currentRow > 0)
            {
                SelectCell(--_currentRow, _currentColumn);
            }
            else if (e.KeyCode == Keys.Right && _currentColumn < Columns - 1)
            {
                SelectCell(_currentRow, ++_currentColumn);
            }
            else if (e.KeyCode == Keys.Left && _currentColumn > 0)
            {
                SelectCell(_currentRow, --_currentColumn);
            }
            else if (e.Control)
            {
                // Ctrl with an arithmetic key opens the edit dialog with that key preset as the
                // operator through SetOperator.
                if (e.KeyCode == Keys.Add || e.KeyCode == Keys.Subtract || e.KeyCode == Keys.Multiply ||
                    e.KeyCode == Keys.Divide
                    || e.KeyCode == Keys.Oemplus
                    || e.KeyCode == Keys.OemMinus || e.KeyCode == Keys.OemQuestion)
                {
                    ShowEditDialog(e);
                    return;
                }
            }

            if (e.KeyCode == Keys.F2)
            {
                SetupMovableTextBox();
            }
        }

        /// <summary>
        /// Shows the edit dialog for editing this array.
        /// </summary>
        /// <param name="e">the key args used shortcut the dialog to edit mode</param>
        private void ShowEditDialog(KeyEventArgs e)
        {
            // Monotonic-restricted arrays cannot be edited through the dialog.
            if (_arrayParam == null || _arrayParam.IsMonotonicRestricted || ReadOnly)
            {
                return;
            }

            _editingWithDialog = true;
            var dialog =
                    new ArrayGridEditViewModel(
                        new ArrayGridEditView(), _arrayParam, _selectedCellRange, _numberOfColumns,
                        (IUserInteraction) GetService(typeof(IUserInteraction)));

            if (e != null)
            {
                // The dialog is WPF, so the Windows Forms key code is turned into a WPF
                // KeyEventArgs on the primary keyboard device.
                InputManager manager = InputManager.Current;
                var keyargs = new System.Windows.Input.KeyEventArgs(manager.PrimaryKeyboardDevice,
                                                                    manager.PrimaryKeyboardDevice.ActiveSource,
                                                                    0,
                                                                    KeyInterop.KeyFromVirtualKey((int) e.KeyCode));
                dialog.SetOperator(keyargs);
            }

            dialog.ShowDialog();

            _editingWithDialog = false;
        }

        /// <summary>
        /// Used to specify that the certain input keys are handled with their normal behaviors.
        /// </summary>
        /// <param name="keyData">the key that may be handled</param>
        /// <returns>
        /// True if this is a recognized key that should be handled normally, false otherwise.
        /// </returns>
        protected override bool IsInputKey(Keys keyData)
        {
            // Arrow keys and Shift combinations other than Shift+Tab are claimed as input keys so
            // OnKeyDown receives them instead of focus navigation. Shift+Tab still moves focus
            // backwards.
            if ((keyData == Keys.Down) || (keyData == Keys.Up) || (keyData == Keys.Left) || (keyData == Keys.Right) ||
                ((keyData & Keys.Shift) == Keys.Shift && (keyData & Keys.Tab) != Keys.Tab))
            {
                return true;
            }

            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Called when a key is pressed while the control has focus.
        /// </summary>
        /// <param name="e">the key event args</param>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);

            // While the edit dialog is open, keystrokes must not open the inline editor under it.
            if (ReadOnly || _editingWithDialog)
            {
                return;
            }

            SetupMovableTextBox();

            if (_movableTextBox.Focused)
            {
                // The key that opened the edit box is replayed into the now-focused text box so it
                // becomes the first typed character.
                SendKeys.SendWait("+^%~(){}[]".IndexOf(e.KeyChar) >= 0
                                      ? "{" + e.KeyChar + "}"
                                      : e.KeyChar.ToString());
            }
        }

        /// <summary>
        /// Called when the control loses focus.
        /// </summary>
        /// <param name="e">the event args</param>
        protected override void OnLeave(EventArgs e)
        {
            _movableTextBox.Visible = false;
            _selectedCellRange = null;

            ClearWriteConstraintString();
            Invalidate();

            base.OnLeave(e);
        }

        /// <summary>
        /// Called when the control gets focus.
        /// </summary>
        /// <param name="e">the event args</param>
        protected override void OnEnter(EventArgs e)
        {
            // Entering the control reselects the last anchor cell. OnLeave cleared the selection.
            SelectCell(_currentRow, _currentColumn);
            base.OnEnter(e);
        }

        /// <summary>
        /// Called when the control layout is requested to be performed.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            if (_movableTextBox.Visible)
            {
                SetMovableTextBoxBounds();
            } //end visible.

            base.OnLayout(levent);
        }

        /// <summary>
        /// When the movable text box is open and the user hits the keyboard buttons, this acts on those buttons.
        /// </summary>
        /// <param name="sender">the object that fired the event</param>
        /// <param name="e">the key press events</param>
        private void MovableTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r') // return key
            {
                //Force the keychar to be handled.
                e.Handled = true;

                // The edit box is hidden and the cursor moves down only on a successful commit. On
                // failure the box stays open with the text restored and selected.
                if (DoCommitAction())
                {
                    _movableTextBox.Visible = false;
                    if (_currentRow < Rows - 1)
                    {
                        SelectCell(++_currentRow, _currentColumn);
                    }

                    Focus();
                }

                return;
            }

            if (e.KeyChar == (char) 27) //Escape key
            {
                //returns the most recent value...this undoes
                e.Handled = true;
                _movableTextBox.Undo();
                _valueHasChanged = false;
            }

            // Escape falls through to here as well, so character 27 is also run through the
            // partial-value check after the undo.
            string movableText = _movableTextBox.Text.Remove(_movableTextBox.SelectionStart,
                                                             _movableTextBox.SelectionLength);
            movableText = movableText.Insert(_movableTextBox.SelectionStart, e.KeyChar.ToString());

            // The text is rebuilt as it would look after this key replaces the selection, and the
            // key is rejected unless that partial text is valid. Backspace (8) is always let
            // through so the user can delete back to a valid state.
            if (!_arrayParam.IsValidPartialValue(new TextValue(movableText, CultureInfo.CurrentCulture)) &&
                e.KeyChar != 8)
            {
                e.Handled = true;
            }
            else
            {
                _valueHasChanged = true;
            }
        }

        /// <summary>
        /// Called when the movable text box is about to lose focus.
        /// </summary>
        /// <param name="sender">the object that fired this event</param>
        /// <param name="e">the cancel event args</param>
        private void MovableTextBox_Validating(object sender, CancelEventArgs e)
        {
            // A failed commit cancels focus loss so the user stays on the bad value, although the
            // box is hidden.
            e.Cancel = !DoCommitAction();
            _movableTextBox.Visible = false;
        }

        public void MovableTextBox_Leave(object sender, EventArgs e)
        {
            ClearWriteConstraintString();
        }

        /// <summary>
        /// Sets clip board data using the DataObject class.  DataObject allows the use of different
        /// classes, such as multiline strings, images, etc.
        /// </summary>
        /// <param name="formats">What type of data to set</param>
        private void SetClipboardData(string[] formats)
        {
            var data = new DataObject();

            foreach (string format in formats)
            {
                if (format.Equals(DataFormats.Text))
                {
                    data.SetData(DataFormats.Text, GetFormattedData('\t'));
                }
                else if (format.Equals(DataFormats.CommaSeparatedValue))
                {
                    string csv = string.Empty;
                    // Where the decimal separator is a comma, a comma delimiter would split values
                    // such as "1,5", so semicolons are used for the CSV copy instead.
                    if (NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.Equals(","))
                    {
                        csv = GetFormattedData(';');
                    }
                    else
                    {
                        csv = GetFormattedData(',');
                    }

                    var stream = new MemoryStream(Encoding.UTF8.GetBytes(csv));
                    data.SetData(DataFormats.CommaSeparatedValue, stream);
                }
            }

            Clipboard.SetDataObject(data, true);
        }

        private string GetFormattedData(char delimiter)
        {
            var formattedString = new StringBuilder();
            var rowData = new List<string>();
            for (int row = _selectedCellRange.LeftUpper.Row; row <= _selectedCellRange.RightLower.Row; ++row)
            {
                for (int column = _selectedCellRange.LeftUpper.Column; column <= _selectedCellRange.RightLower.Column;
                     ++column)
                {
                    // The "r" format is used instead of the display format so copied text keeps
                    // the full value rather than the rounded display form.
                    rowData.Add(_arrayParam.GetValue(GetValueIndex(row, column), "r", CultureInfo.CurrentCulture));
                }

                formattedString.Append(GetDelimitedString(rowData.ToArray(), delimiter));
                rowData.Clear();
            }
            // Every row ends with Environment.NewLine from GetDelimitedString, so only the
            // trailing one is cut off here. Example: 2x2 selection "1\t2\r\n3\t4\r\n" becomes
            // "1\t2\r\n3\t4". Requires a non-null selection with at least one row.
            return formattedString.ToString(0, formattedString.Length - Environment.NewLine.Length);
        }

        /// <summary>
        /// Returns a string of values from a string array delimted by the specified character.
        /// </summary>
        /// <param name="values">Values to be delimited.</param>
        /// <param name="delimiter">Character that represents the delimiter to be used.</param>
        /// <returns></returns>
        public string GetDelimitedString(string[] values, char delimiter)
        {
            var formattedString = new StringBuilder();

            for (int index = 0; index < values.Length; index++)
            {
                string value = values[index] != null ? values[index] : string.Empty;

                //Lets handle the case where delimiter may be inside the field
                if (value.IndexOfAny(new char[] {delimiter, '"'}) >= 0)
                {
                    value = "\"" + value.Replace("\"", "\"\"") + "\"";
                }

                formattedString.Append(value);
                if (index < values.Length - 1)
                {
                    formattedString.Append(delimiter);
                }
            }
            formattedString.Append(Environment.NewLine);
            return formattedString.ToString();
        }

        /// <summary>
        /// Test the table size to make sure it will fit in the selected cell range.
        /// </summary>
        /// <param name="tableData">Table that is going to be tested.</param>
        /// <returns>True if table is equal to or smaller than the selected number of rows, else false.</returns>
        private bool CheckImportedTableSize(string[][] tableData)
        {
            string errorMessage = null;

            // A paste must match the selected block exactly in rows and in every row's column
            // count.
            if (tableData.Length == _selectedCellRange.Rows)
            {
                foreach (string[] row in tableData)
                {
                    if (row.Length != _selectedCellRange.Columns)
                    {
                        errorMessage = "The selected number of columns do not match the data being pasted.";
                        break;
                    }
                }
            }
            else
            {
                errorMessage = "The selected number of rows do not match the data being pasted.";
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                MessageBox.Show(this, errorMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes a IDataObject and looks for Text or Comma Separated Values.
        /// If this is found it returns a string 2D
        /// </summary>
        /// <param name="data">DataObject that contains text to read.</param>
        /// <returns>Rows and Columns read from the clipboard.</returns>
        private string[][] ExtractClipboardData(IDataObject data)
        {
            DelimitedTextReader textReader = null;
            var rows = new List<string[]>();
            try
            {
                // Text is preferred over CSV when both are present. Text is read as tab-delimited,
                // CSV as comma-delimited.
                if (data.GetDataPresent(DataFormats.Text))
                {
                    textReader =
                        new DelimitedTextReader(
                            new MemoryStream(Encoding.UTF8.GetBytes((string) data.GetData(DataFormats.Text))), '\t');
                }
                else if (data.GetDataPresent(DataFormats.CommaSeparatedValue))
                {
                    textReader =
                        new DelimitedTextReader((Stream) data.GetData(DataFormats.CommaSeparatedValue), ',');
                }

                string[] rowVals;
                if (textReader != null)
                {
                    //read lines until we reach the end of the file indicated by null
                    while ((rowVals = textReader.GetDelimitedStrings()) != null)
                    {
                        rows.Add(rowVals);
                    }
                }
            }
            finally
            {
                if (textReader != null)
                {
                    textReader.Dispose();
                }
            }

            return rows.ToArray();
        }

        /// <summary>
        /// Called when the user has clicked the copy menu item.
        /// </summary>
        /// <param name="sender">the object that fired this event</param>
        /// <param name="e">the event args</param>
        private void _copyMenuItem_Click(object sender, EventArgs e)
        {
            if (_selectedCellRange == null)
            {
                return;
            }

            //Make multiple formats available to handle multiple paste targets
            SetClipboardData(new string[]
                {DataFormats.Text, DataFormats.CommaSeparatedValue});
        }

        /// <summary>
        /// Returns true if all the values to be copied are valid.
        /// </summary>
        /// <param name="valueTable">Values to be copied to the selected cell range.</param>
        /// <returns>True if all the values are valid, else false.</returns>
        private bool IsValidValues(string[][] valueTable)
        {
            int row = 0;
            foreach (string[] valueRow in valueTable)
            {
                int column = 0;
                foreach (string value in valueRow)
                {
                    uint index = GetValueIndex(_selectedCellRange.LeftUpper.Row + row,
                                               _selectedCellRange.LeftUpper.Column + column);
                    if (!IsValidValue(index, new TextValue(value, CultureInfo.CurrentCulture)))
                    {
                        return false;
                    }

                    column++;
                }
                row++;
            }
            return true;
        }

        /// <summary>
        /// Called when the user has clicked the paste menu item.
        /// </summary>
        /// <param name="sender">the object that fired this event</param>
        /// <param name="e">the event args</param>
        private void _pasteMenuItem_Click(object sender, EventArgs e)
        {
            if (_arrayParam.IsMonotonicRestricted || ReadOnly)
            {
                return;
            }

            IDataObject data = Clipboard.GetDataObject();
            string[][] tableData = null;
            TextValue[] writeArr;
            try
            {
                tableData = ExtractClipboardData(data);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Error encountered while pasting values. " + ex.Message, Application.ProductName,
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            //Verify the clip board contents are valid
            if (tableData != null && !CheckImportedTableSize(tableData))
            {
                return;
            }

            //Verify the values are valid to the parameter
            if (!IsValidValues(tableData))
            {
                return;
            }

            //We can continue
            writeArr = null;
            int row = 0;
            // Each pasted row is written as its own block starting at the selection's left column.
            // A failed row is only traced and the rest continue.
            foreach (string[] valueRow in tableData)
            {
                writeArr = new TextValue[_selectedCellRange.Columns];
                int column = 0;
                foreach (string value in valueRow)
                {
                    writeArr[column] = new TextValue(value, CultureInfo.CurrentCulture);
                    column++;
                }
                try
                {
                    _arrayParam.WriteValues(
                        GetValueIndex(_selectedCellRange.LeftUpper.Row + row, _selectedCellRange.LeftUpper.Column),
                        writeArr, WriteFinished, null);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(String.Format("Paste failed: {0}", ex.Message));
                }
                row++;
            }
        }

        /// <summary>
        /// Called when a value has been written.
        /// </summary>
        /// <param name="succeeded">whether the value was written succesfully or not</param>
        private void WriteFinished(bool succeeded)
        {
            if (!succeeded)
            {
                // After a failed write the grid is refreshed from the parameter so the cell stops
                // showing the rejected value.
                ArrayChanged(_arrayParam);
            }
        }

        /// <summary>
        /// Called when the user has clicked the select all menu item.
        /// </summary>
        /// <param name="sender">the object that fired this event</param>
        /// <param name="e">the event args</param>
        private void _selectAllMenuItem_Click(object sender, EventArgs e)
        {
            SelectCellRange(0, 0, Rows - 1, Columns - 1);
        }

        /// <summary>
        /// Called when the user has clicked the edit menu item.
        /// </summary>
        /// <param name="sender">the object that fired this event</param>
        /// <param name="e">the event args</param>
        private void _editMenuItem_Click(object sender, EventArgs e)
        {
            ShowEditDialog(null);
        }

        /// <summary>
        /// Called when the context menu has been opened.
        /// </summary>
        /// <param name="sender">the object that fired this event</param>
        /// <param name="e">the event args</param>
        private void _contextMenu_Popup(object sender, EventArgs e)
        {
            IDataObject data = Clipboard.GetDataObject();

            // Paste is enabled only for text or CSV on the clipboard and an editable,
            // non-monotonic array.
            _pasteMenuItem.Enabled = (data.GetDataPresent(DataFormats.CommaSeparatedValue) ||
                                      data.GetDataPresent(DataFormats.Text)) && !_arrayParam.IsMonotonicRestricted &&
                                     !ReadOnly;
            _editMenuItem.Enabled = !ReadOnly && !_arrayParam.IsMonotonicRestricted;
        }

        /// <summary>
        /// Gets the service represented by the specified type.  TypeArray controls are
        /// not sites themselfs, so this will forward such a request to the service provider
        /// this control is contained on.
        /// </summary>
        /// <param name="serviceType">the requested service type</param>
        /// <returns>the service represented by the type</returns>
        public object GetService(Type serviceType)
        {
            // This control is not a site, so service requests go to a parent that provides
            // services, or return null.
            var serviceProvider = Parent as IServiceProvider;
            if (serviceProvider == null)
            {
                return null;
            }

            return serviceProvider.GetService(serviceType);
        }
        #endregion
    }
}
