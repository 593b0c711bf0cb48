/*
 * Shows a lookup table with two indexes as three grids, each with an orientable label: a
 * one-column vertical index grid, a one-row horizontal index grid and an output grid. Setting Rows
 * and Columns resizes the grids and the control, and _size records the size that OnLayout then
 * holds to. ParametersAvailable fetches the table parameter and rejects it if it is hidden or
 * incompatible. It then binds each grid to its array and subscribes IndexChanged to the index
 * arrays and input parameters. When all of them hold values, HighlightCells marks the cells that
 * bracket the current inputs. ParametersUnavailable, also called from Dispose, restores the
 * configured units and removes every subscription.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The vertical index grid owns the row count and the horizontal index grid owns the column
    /// count. The output grid follows both, with one fewer row and one fewer column when range
    /// indexing is on.
    /// </summary>
    [Designer(typeof(LookupTable3dDesigner))]
    public class LookupTable3D : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider, ILookupTableControl, IFormatable, IDeviceAssociate, ICompatibleTypesFilterProvider
    {
        #region Events

        /// <summary>
        /// Each event is raised at the end of its property's setter, after the grids have been
        /// updated. The NumberFormat and ReadOnly setters raise no event.
        /// </summary>
        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler HighlightColorChanged;
        public event EventHandler IsRangeIndexingChanged;
        public event EventHandler HorizontalIndexLabelChanged;
        public event EventHandler VerticalIndexLabelChanged;
        public event EventHandler OutputLabelChanged;
        public event EventHandler RowsChanged;
        public event EventHandler ColumnsChanged;
        public event EventHandler UpdateOutputContinuouslyChanged;
        public event EventHandler UpdateHorizontalIndexContinuouslyChanged;
        public event EventHandler UpdateVerticalIndexContinuouslyChanged;
        public event EventHandler HorizontalIndexNumberFormatChanged;
        public event EventHandler VerticalIndexNumberFormatChanged;
        public event EventHandler OutputNumberFormatChanged;

        #endregion // Events


        #region fields

        private System.ComponentModel.Container _components;

        private ArrayGrid _outputArrayGrid;
	    private LocalizedString _vertIndexLabelText;
	    private LocalizedString _horzIndexLabelText;
	    private LocalizedString _outputLabelText;
	    /// <summary>
	    /// Configured units, set through the *UnitsText properties or the descriptor constructor;
	    /// ParametersUnavailable puts them back on display.
	    /// </summary>
	    private LocalizedString _vertIndexUnits;
	    private LocalizedString _horzIndexUnits;
	    private LocalizedString _outputUnits;
	    /// <summary>
	    /// Units currently shown in the label text; UpdateToParameter replaces them with the bound
	    /// parameter's units without touching the configured values.
	    /// </summary>
	    private LocalizedString _displayedVertIndexUnits;
	    private LocalizedString _displayedHorzIndexUnits;
	    private LocalizedString _displayedOutputUnits;
        private OrientableLabel _vertIndexArrayLabel;
        private OrientableLabel _horzIndexArrayLabel;
        private OrientableLabel _outputArrayLabel;
        private ArrayGrid _horzIndexArrayGrid;
        private ArrayGrid _vertIndexArrayGrid;

        /// <summary>
        /// Horizontal gap in pixels between the vertical index grid and the output grid, used both
        /// by the minimum width check and by the relayout in OnLayout.
        /// </summary>
        private const int ARRAY_PADDING = 4;
        /// <summary>
        /// Size the control is allowed to have: OnLayout always reverts a height change and reverts
        /// a width change that is too narrow, so Rows, Columns and OnLayout update this before
        /// resizing.
        /// </summary>
        private Size _size;

        /// <summary>
        /// Values looked up in the index arrays, with slot 0 feeding the vertical index and slot 1
        /// the horizontal index; null while no parameter document is bound.
        /// </summary>
        private IBasicParameter[] _inputParameters;
        /// <summary>
        /// Bound table parameter, or null when no document is available or when UpdateToParameter
        /// rejected the table; the handlers return early on null.
        /// </summary>
        private LookupTableParameter _lookupTableParam;
        private readonly ToolParameterName _toolParameterName = new ToolParameterName((DeviceName)null, ParameterName.NullParameterName);

        /// <summary>
        /// When true, output cell k lies between index entries k and k+1, so the output grid has
        /// one fewer row and one fewer column than the index grids.
        /// </summary>
        private bool _isRangeIndexing;

        #endregion

        #region constructor

        /// <summary>
        /// InitializeProperties runs after InitializeComponent so that _size captures the laid-out
        /// size of 392 by 238.
        /// </summary>
        public LookupTable3D()
        {
            InitializeComponent();
            InitializeProperties();
        }

        /// <summary>
        /// Index array 0 becomes the vertical axis and index array 1 the horizontal axis.
        /// </summary>
        public LookupTable3D(LookupTableDescriptor descriptor)
            : this()
        {
            // Set before Rows and Columns below, because those setters size the output grid from
            // this flag.
            _isRangeIndexing = descriptor.IsRangeIndexing;
            // Units are set before labels because the unit setters format with the label text,
            // which is still unset here; the label setters then rebuild the text with units.
            VerticalIndexUnitsText = new LocalizedString(descriptor.IndexArrayDescriptors[0].Units);
            HorizontalIndexUnitsText = new LocalizedString(descriptor.IndexArrayDescriptors[1].Units);
            OutputUnitsText = new LocalizedString(descriptor.OutputArrayDescriptor.Units);
            VerticalIndexLabel = new LocalizedString(descriptor.IndexArrayDescriptors[0].Name.DisplayName);
            HorizontalIndexLabel = new LocalizedString(descriptor.IndexArrayDescriptors[1].Name.DisplayName);
            OutputLabel = new LocalizedString(descriptor.OutputArrayDescriptor.Name.DisplayName);
            _toolParameterName = new ToolParameterName(descriptor.Name.EscapedName);
            // For example, a vertical index array of size 8 gives 8 vertical index rows and 8
            // output rows, or 7 output rows with range indexing.
            Rows = ((IArrayDescriptor)descriptor.IndexArrayDescriptors[0].DataTypeDescriptor).Size;
            Columns = ((IArrayDescriptor)descriptor.IndexArrayDescriptors[1].DataTypeDescriptor).Size;
            // An array marked read-only in the descriptor gets a grid that updates continuously.
            UpdateVerticalIndexContinuously = descriptor.IndexArrayDescriptors[0].IsReadOnly;
            UpdateHorizontalIndexContinuously = descriptor.IndexArrayDescriptors[1].IsReadOnly;
            UpdateOutputContinuously = descriptor.OutputArrayDescriptor.IsReadOnly;
        }
        
        #endregion

        /// <summary>
        /// The IsDisposed check keeps a second Dispose from repeating the unsubscription. Passing
        /// the null polling group removes the handlers without naming a real group.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (! IsDisposed && disposing)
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
        /// Default layout of 8 rows by 4 columns: the label strips are 28 pixels wide or tall, the
        /// horizontal index and output grids start at x 112 and share a width of 276, and the
        /// vertical and output grids start at y 58 with a height of 148.
        /// </summary>
        private void InitializeComponent()
        {
            this._horzIndexArrayGrid = new Obtanix.ToolKit.Tool.ArrayGrid();
            this._vertIndexArrayGrid = new Obtanix.ToolKit.Tool.ArrayGrid();
            this._vertIndexArrayLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._outputArrayGrid = new Obtanix.ToolKit.Tool.ArrayGrid();
            this._horzIndexArrayLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this._outputArrayLabel = new Obtanix.ToolKit.Tool.OrientableLabel();
            this.SuspendLayout();
            // 
            // _horzIndexArrayGrid
            // 
            this._horzIndexArrayGrid.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left));
            this._horzIndexArrayGrid.BackColor = System.Drawing.SystemColors.Window;
            this._horzIndexArrayGrid.Columns = 4;
            this._horzIndexArrayGrid.Enabled = false;
            this._horzIndexArrayGrid.GridLineColor = System.Drawing.SystemColors.GrayText;
            this._horzIndexArrayGrid.Location = new System.Drawing.Point(112, 32);
            this._horzIndexArrayGrid.Name = "_horzIndexArrayGrid";
            this._horzIndexArrayGrid.NumberFormat = new Obtanix.ToolKit.Tool.NumberFormat(Obtanix.ToolKit.Tool.NumberFormat.NumberFormats.Auto, ((uint)(0u)));
            this._horzIndexArrayGrid.Rows = 1;
            this._horzIndexArrayGrid.Size = new System.Drawing.Size(276, 22);
            this._horzIndexArrayGrid.TabIndex = 1;
            this._horzIndexArrayGrid.Text = "arrayGrid2";
            this._horzIndexArrayGrid.UpdateContinuously = false;
            // 
            // _vertIndexArrayGrid
            // 
            this._vertIndexArrayGrid.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left));
            this._vertIndexArrayGrid.BackColor = System.Drawing.SystemColors.Window;
            this._vertIndexArrayGrid.Columns = 1;
            this._vertIndexArrayGrid.Enabled = false;
            this._vertIndexArrayGrid.GridLineColor = System.Drawing.SystemColors.GrayText;
            this._vertIndexArrayGrid.Location = new System.Drawing.Point(32, 58);
            this._vertIndexArrayGrid.Name = "_vertIndexArrayGrid";
            this._vertIndexArrayGrid.NumberFormat = new Obtanix.ToolKit.Tool.NumberFormat(Obtanix.ToolKit.Tool.NumberFormat.NumberFormats.Auto, ((uint)(0u)));
            this._vertIndexArrayGrid.Rows = 8;
            this._vertIndexArrayGrid.Size = new System.Drawing.Size(72, 148);
            this._vertIndexArrayGrid.TabIndex = 5;
            this._vertIndexArrayGrid.Text = "arrayGrid1";
            this._vertIndexArrayGrid.UpdateContinuously = false;
            // 
            // _vertIndexArrayLabel
            // 
            this._vertIndexArrayLabel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left));
            this._vertIndexArrayLabel.Location = new System.Drawing.Point(1, 58);
            this._vertIndexArrayLabel.Name = "_vertIndexArrayLabel";
            this._vertIndexArrayLabel.Size = new System.Drawing.Size(28, 148);
            this._vertIndexArrayLabel.TabIndex = 8;
            this._vertIndexArrayLabel.Text = "Vertical Index";
            this._vertIndexArrayLabel.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this._vertIndexArrayLabel.TextDirection = Obtanix.ToolKit.Tool.ToolLabelDescriptor.TextDir.Left;
            // 
            // _outputArrayGrid
            // 
            this._outputArrayGrid.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left));
            this._outputArrayGrid.BackColor = System.Drawing.SystemColors.Window;
            this._outputArrayGrid.Columns = 4;
            this._outputArrayGrid.Enabled = false;
            this._outputArrayGrid.GridLineColor = System.Drawing.SystemColors.GrayText;
            this._outputArrayGrid.Location = new System.Drawing.Point(112, 58);
            this._outputArrayGrid.Name = "_outputArrayGrid";
            this._outputArrayGrid.NumberFormat = new Obtanix.ToolKit.Tool.NumberFormat(Obtanix.ToolKit.Tool.NumberFormat.NumberFormats.Auto, ((uint)(0u)));
            this._outputArrayGrid.Rows = 8;
            this._outputArrayGrid.Size = new System.Drawing.Size(276, 148);
            this._outputArrayGrid.TabIndex = 7;
            this._outputArrayGrid.Text = "arrayGrid3";
            this._outputArrayGrid.UpdateContinuously = false;
            // 
            // _horzIndexArrayLabel
            // 
            this._horzIndexArrayLabel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left));
            this._horzIndexArrayLabel.Location = new System.Drawing.Point(112, 1);
            this._horzIndexArrayLabel.Name = "_horzIndexArrayLabel";
            this._horzIndexArrayLabel.Size = new System.Drawing.Size(276, 28);
            this._horzIndexArrayLabel.TabIndex = 1;
            this._horzIndexArrayLabel.Text = "Horizontal Index";
            this._horzIndexArrayLabel.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // _outputArrayLabel
            // 
            this._outputArrayLabel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left));
            this._outputArrayLabel.Location = new System.Drawing.Point(112, 209);
            this._outputArrayLabel.Name = "_outputArrayLabel";
            this._outputArrayLabel.Size = new System.Drawing.Size(276, 28);
            this._outputArrayLabel.TabIndex = 0;
            this._outputArrayLabel.Text = "Output";
            this._outputArrayLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // LookupTable3D
            // 
            this.Controls.Add(this._outputArrayLabel);
            this.Controls.Add(this._horzIndexArrayLabel);
            this.Controls.Add(this._outputArrayGrid);
            this.Controls.Add(this._vertIndexArrayLabel);
            this.Controls.Add(this._vertIndexArrayGrid);
            this.Controls.Add(this._horzIndexArrayGrid);
            this.Name = "LookupTable3D";
            this.Size = new System.Drawing.Size(392, 238);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Records the current size as the baseline that OnLayout enforces.
        /// </summary>
        private void InitializeProperties()
        {
            _size = Size;
        }

        #region properties

        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [Editor(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            // The device name is stored inside the shared tool parameter name, so setting it
            // changes which device the table is looked up from on the next ParametersAvailable.
            set
            {
                _toolParameterName.DeviceName = value;
                if (DeviceNameChanged != null)
                {
                    DeviceNameChanged(this, new EventArgs());
                }
            }
        }

        [Category("Data")]
        [DisplayName("Parameter Name")]
        [Editor(typeof (FilteredParameterDescriptorEditor), typeof (System.Drawing.Design.UITypeEditor))]
        [Description( "The name of the parameter associated with this component. The name is hiearchical "+
                      "and the parts of the name are separated with a period ('.').  Periods within a "+
                      "name are represented with two periods ('..'). Parameter names are defined by "+
                      "the device application.")]
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            // Clearing the grid names unbinds the grids from the previous table's arrays;
            // UpdateToParameter gives them the new array names on the next ParametersAvailable.
            set { 
                _toolParameterName.ParameterName = value;
                _vertIndexArrayGrid.ParameterName = ParameterName.NullParameterName;
                _horzIndexArrayGrid.ParameterName = ParameterName.NullParameterName;
                _outputArrayGrid.ParameterName = ParameterName.NullParameterName;
                if (ParameterNameChanged != null)
                {
                    ParameterNameChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
		public LocalizedString HorizontalIndexLabel
	    {
			get { return _horzIndexLabelText; }
			set
			{
				_horzIndexLabelText = value;
				// The label reads as label text followed by the displayed units in parentheses,
				// for example Speed and rpm give "Speed (rpm)".
				_horzIndexArrayLabel.Text = string.Format("{0} ({1})", _horzIndexLabelText, _displayedHorzIndexUnits);
				Invalidate();
                if (HorizontalIndexLabelChanged != null)
                {
                    HorizontalIndexLabelChanged(this, new EventArgs());
                }
			}
	    }

        [Category("Appearance")]
		public LocalizedString VerticalIndexLabel
	    {
			get { return _vertIndexLabelText; }
			set
			{
				_vertIndexLabelText = value;
				_vertIndexArrayLabel.Text = string.Format("{0} ({1})", _vertIndexLabelText, _displayedVertIndexUnits);
				Invalidate();
                if (VerticalIndexLabelChanged != null)
                {
                    VerticalIndexLabelChanged(this, new EventArgs());
                }
			}
	    }

        [Category("Appearance")]
		public LocalizedString OutputLabel
	    {
			get { return _outputLabelText; }
			set
			{
				_outputLabelText = value;
				_outputArrayLabel.Text = string.Format("{0} ({1})", _outputLabelText, _displayedOutputUnits);
				Invalidate();
                if (OutputLabelChanged != null)
                {
                    OutputLabelChanged(this, new EventArgs());
                }
			}
	    }

        [Category("Appearance")]
        public LocalizedString HorizontalIndexUnitsText
	    {
			get { return _horzIndexUnits; }
			set
			{
				// The configured units are kept separately so that ParametersUnavailable can
				// restore them after a bound parameter's units were displayed.
				_horzIndexUnits = value;
				SetHorizontalIndexUnits(value);
			}
	    }

		/// <summary>
		/// Changes only the displayed units and the label text, leaving the configured units
		/// property unchanged.
		/// </summary>
		private void SetHorizontalIndexUnits(LocalizedString units)
		{
			_displayedHorzIndexUnits = units;
			_horzIndexArrayLabel.Text = string.Format("{0} ({1})", _horzIndexLabelText, units);
			Invalidate();
		}

        [Category("Appearance")]
        public LocalizedString VerticalIndexUnitsText
        {
            get { return _vertIndexUnits; }
			set
			{
				_vertIndexUnits = value;
				SetVerticalIndexUnits(value);
			}
        }

	    private void SetVerticalIndexUnits(LocalizedString units)
	    {
			_displayedVertIndexUnits = units;
			_vertIndexArrayLabel.Text = string.Format("{0} ({1})", _vertIndexLabelText, units);
			Invalidate();
	    }

        [Category("Appearance")]
        public LocalizedString OutputUnitsText
	    {
			get { return _outputUnits; }
			set
			{
				_outputUnits = value;
				SetOutputUnits(value);
			}
	    }

		private void SetOutputUnits(LocalizedString units)
		{
			_displayedOutputUnits = units;
			_outputArrayLabel.Text = string.Format("{0} ({1})", _outputLabelText, units);
			Invalidate();
		}

        [Browsable(false)]
        public int Rows
        {
            get { return _vertIndexArrayGrid.Rows; }
            // The control grows or shrinks by exactly the change in the vertical index grid's
            // height, and the output label moves down by the same amount.
            set
            {
                // Layout is suspended so that the intermediate size changes do not reach OnLayout
                // before _size has been updated.
                SuspendLayout();
                int oldVertIndexHeight = _vertIndexArrayGrid.Height;
                _vertIndexArrayGrid.Rows = value;
                _outputArrayGrid.Rows = _isRangeIndexing ? value - 1 : value;
                // With range indexing the output grid is shifted down by half an output row, so
                // that each output row sits between two vertical index rows.
                _outputArrayGrid.Top = _vertIndexArrayGrid.Top + (_isRangeIndexing ? _outputArrayGrid.Height / _outputArrayGrid.Rows / 2 : 0);
                _vertIndexArrayLabel.Height = _vertIndexArrayGrid.Height;
                _outputArrayLabel.Top += _vertIndexArrayGrid.Height - oldVertIndexHeight;
                // _size is updated before Height is assigned so that OnLayout finds matching
                // heights and does not revert the new height.
                _size.Height = Height + (_vertIndexArrayGrid.Height - oldVertIndexHeight);
                Height = _size.Height;
                ResumeLayout(false);
                if (RowsChanged != null)
                {
                    RowsChanged(this, new EventArgs());
                }
            }
        }

        [Browsable(false)]
        public int Columns
        {
            get { return _horzIndexArrayGrid.Columns; }
            // Mirrors Rows along the horizontal axis: the output grid shifts right by half an
            // output column under range indexing, and the control's width changes by the change in
            // the horizontal index grid's width.
            set
            {
                SuspendLayout();
                int oldHorzIndexWidth = _horzIndexArrayGrid.Width;
                _horzIndexArrayGrid.Columns = value;
                _outputArrayGrid.Columns = _isRangeIndexing ? value - 1 : value;
                _outputArrayGrid.Left = _horzIndexArrayGrid.Left + (_isRangeIndexing ? _outputArrayGrid.Width / _outputArrayGrid.Columns / 2 : 0);
                _horzIndexArrayLabel.Width = _horzIndexArrayGrid.Width;
                _outputArrayLabel.Width = _outputArrayGrid.Width;
                // As with Rows, _size comes first so that OnLayout's width check accepts the new
                // width.
                _size.Width = Width + (_horzIndexArrayGrid.Width - oldHorzIndexWidth);
                Width = _size.Width;
                ResumeLayout(false);
                if (ColumnsChanged != null)
                {
                    ColumnsChanged(this, new EventArgs());
                }
            }
        }

        [Category("Behavior")]
        public bool UpdateHorizontalIndexContinuously
        {
            get { return _horzIndexArrayGrid.UpdateContinuously; }
            set
            {
                _horzIndexArrayGrid.UpdateContinuously = value;
                if (UpdateHorizontalIndexContinuouslyChanged != null)
                {
                    UpdateHorizontalIndexContinuouslyChanged(this, new EventArgs());
                }
            }
        }

        [Category("Behavior")]
        public bool UpdateVerticalIndexContinuously
        {
            get { return _vertIndexArrayGrid.UpdateContinuously; }
            set
            {
                _vertIndexArrayGrid.UpdateContinuously = value;
                if (UpdateVerticalIndexContinuouslyChanged != null)
                {
                    UpdateVerticalIndexContinuouslyChanged(this, new EventArgs());
                }
            }
        }

        [Category("Behavior")]
        public bool UpdateOutputContinuously
        {
            get { return _outputArrayGrid.UpdateContinuously; }
            set
            {
                _outputArrayGrid.UpdateContinuously = value;
                if (UpdateOutputContinuouslyChanged != null)
                {
                    UpdateOutputContinuouslyChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Applies one format to all three grids and reports the vertical index grid's format. It
        /// raises none of the per-grid format events.
        /// </summary>
        [Browsable(false)]
        public NumberFormat NumberFormat
        {
            get { return _vertIndexArrayGrid.NumberFormat; }
            set
            {
                _vertIndexArrayGrid.NumberFormat = value;
                _horzIndexArrayGrid.NumberFormat = value;
                _outputArrayGrid.NumberFormat = value;
            }
        }

        [Category("Appearance")]
        public NumberFormat VerticalIndexNumberFormat
        {
            get { return _vertIndexArrayGrid.NumberFormat; }
            set
            {
                _vertIndexArrayGrid.NumberFormat = value;
                if (VerticalIndexNumberFormatChanged != null)
                {
                    VerticalIndexNumberFormatChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        public NumberFormat HorizontalIndexNumberFormat
        {
            get { return _horzIndexArrayGrid.NumberFormat; }
            set
            {
                _horzIndexArrayGrid.NumberFormat = value;
                if (HorizontalIndexNumberFormatChanged != null)
                {
                    HorizontalIndexNumberFormatChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        public NumberFormat OutputNumberFormat
        {
            get { return _outputArrayGrid.NumberFormat; }
            set
            {
                _outputArrayGrid.NumberFormat = value;
                if (OutputNumberFormatChanged != null)
                {
                    OutputNumberFormatChanged(this, new EventArgs());
                }
            }
        }

        [Category("Appearance")]
        public SerializableColor HighlightColor
        {
            // Reads the output grid's color, which HighlightDifferences may have replaced with
            // yellow.
            get { return _outputArrayGrid.HighlightColor; }
            set
            {
                _horzIndexArrayGrid.HighlightColor = value;
                _vertIndexArrayGrid.HighlightColor = value;
                _outputArrayGrid.HighlightColor = value;
                if (HighlightColorChanged != null)
                {
                    HighlightColorChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Reports the horizontal grid's state but sets all three grids, so the getter only
        /// reflects the others if they were last set through this property.
        /// </summary>
        public bool ReadOnly
        {
            get { return _horzIndexArrayGrid.ReadOnly; }
            set
            {
                _horzIndexArrayGrid.ReadOnly = value;
                _vertIndexArrayGrid.ReadOnly = value;
                _outputArrayGrid.ReadOnly = value;
            }
        }

        [Browsable(false)]
        public bool IsRangeIndexing
        {
            get { return _isRangeIndexing; }
            // Only stores the flag. The grid sizes and offsets follow it the next time Rows or
            // Columns is set, and compatibility checks use it on the next ParametersAvailable.
            set
            {
                _isRangeIndexing = value;
                if (IsRangeIndexingChanged != null)
                {
                    IsRangeIndexingChanged(this, new EventArgs());
                }
            }
        }

        [Browsable( false )]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            // Offers only lookup tables with more than one index whose range mode matches this
            // control; ParameterIsCompatible later demands exactly two index arrays.
            get
            {
                return CompatibleParameterDescriptorsProvider.FilterOnLookupTableType(
                    descriptor => ((LookupTableDescriptor) descriptor).IndexCount > 1
                                  && ((LookupTableDescriptor) descriptor).IsRangeIndexing == _isRangeIndexing);
            }
        }

        #endregion properties


        /// <summary>
        /// The &amp;&amp; operator short-circuits, so if the output grid fails to commit, the two
        /// index grids are not committed.
        /// </summary>
        public bool CommitValue()
        {
            return _outputArrayGrid.CommitValue() && _horzIndexArrayGrid.CommitValue() && _vertIndexArrayGrid.CommitValue();
        }

        /// <summary>
        /// Does nothing when no table is bound, when the other table is null or when the two tables
        /// differ in size. Otherwise every differing cell in the three grids is highlighted in
        /// yellow, replacing the highlight color.
        /// </summary>
        public void HighlightDifferences(LookupTableParameter otherTableParam)
        {
            if (_lookupTableParam == null || otherTableParam == null || ! _lookupTableParam.Value.SizeEquals(otherTableParam.Value))
            {
                return;
            }
            var vertIndexDiffs = _lookupTableParam.IndexArrays[0].GetDifferenceIndexes(otherTableParam.IndexArrays[0]);
            var horzIndexDiffs = _lookupTableParam.IndexArrays[1].GetDifferenceIndexes(otherTableParam.IndexArrays[1]);
            var outputDiffs    = _lookupTableParam.OutputArray.GetDifferenceIndexes(otherTableParam.OutputArray);

            _horzIndexArrayGrid.HighlightColor = new SerializableColor(Color.Yellow);
            _vertIndexArrayGrid.HighlightColor = _horzIndexArrayGrid.HighlightColor;
            _outputArrayGrid.HighlightColor    = _horzIndexArrayGrid.HighlightColor;
            _vertIndexArrayGrid.HighlightCells = GetDifferenceCells(vertIndexDiffs, _vertIndexArrayGrid.Columns);
            _horzIndexArrayGrid.HighlightCells = GetDifferenceCells(horzIndexDiffs, _horzIndexArrayGrid.Columns);
            _outputArrayGrid.HighlightCells    = GetDifferenceCells(outputDiffs, _outputArrayGrid.Columns);
        }

        /// <summary>
        /// Converts flat array positions to grid cells by row = index / columns and column = index
        /// % columns. For example, position 9 in a 4-column output grid is row 2, column 1, and
        /// position 5 in the one-column vertical grid is row 5, column 0.
        /// </summary>
        private CellReference[] GetDifferenceCells(int[] indexes, int columns)
        {
            var cells = new List<CellReference>();
            foreach (var index in indexes)
            {
                cells.Add(new CellReference(index/columns, index%columns));
            }
            return cells.ToArray();
        }

        #region parameter interaction methods

        /// <summary>
        /// UpdateToParameter runs before the grids are notified so that they already carry the
        /// table's array names when they bind to the document.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _lookupTableParam = paramDocument.GetTableParameter(_toolParameterName.ParameterName);
            UpdateToParameter(paramDocument, pollingGroup);
            _horzIndexArrayGrid.ParametersAvailable(paramDocument, pollingGroup);
            _vertIndexArrayGrid.ParametersAvailable(paramDocument, pollingGroup);
            _outputArrayGrid.ParametersAvailable(paramDocument, pollingGroup);
        }

        /// <summary>
        /// Restores the configured units and disables the labels. Input parameters are unsubscribed
        /// and removed from the polling group, and only the index arrays are unsubscribed because
        /// the output array is never subscribed.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            _horzIndexArrayGrid.ParametersUnavailable(pollingGroup);
            _vertIndexArrayGrid.ParametersUnavailable(pollingGroup);
            _outputArrayGrid.ParametersUnavailable(pollingGroup);
			SetVerticalIndexUnits(_vertIndexUnits);
			SetHorizontalIndexUnits(_horzIndexUnits);
			SetOutputUnits(_outputUnits);
			_horzIndexArrayLabel.Enabled = false;
			_vertIndexArrayLabel.Enabled = false;
			_outputArrayLabel.Enabled = false;
            if (_inputParameters != null)
            {
                foreach (var inputParameter in _inputParameters)
                {
                    if (inputParameter != null)
                    {
                        inputParameter.ValueUpdated -= IndexChanged;
                        inputParameter.RemoveFromPollingGroup(pollingGroup, this);
                    }
                }
                _inputParameters = null;
            }
            if (_lookupTableParam != null)
            {
                foreach (var indexArray in _lookupTableParam.IndexArrays)
                {
                    if (indexArray != null)
                    {
                        indexArray.ValueUpdated -= IndexChanged;
                    }
                }
                _lookupTableParam = null;
            }
        }

        /// <summary>
        /// Repeats the read-restriction check, since a new security level may allow or block the
        /// index and input values that drive highlighting.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            UpdateToParameterSecurity(pollingGroup);
            _horzIndexArrayGrid.SecurityLevelChanged(pollingGroup);
            _vertIndexArrayGrid.SecurityLevelChanged(pollingGroup);
            _outputArrayGrid.SecurityLevelChanged(pollingGroup);
        }

		/// <summary>
		/// Register this control to accept database initialization events
		/// </summary>
		public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
		{
			registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
		}

		/// <summary>
		/// Unregister this control from receiving database initialization events
		/// </summary>
		public void Unregister(ParameterDocumentUserRegistry registrationService)
		{
			registrationService.UnregisterParameterDocumentUser(this);
		}

        #endregion // parameter interaction methods
        
        #region helper methods
        
        /// <summary>
        /// Hidden or incompatible tables are dropped by nulling the field, so the later security
        /// check and the IndexChanged handler do nothing.
        /// </summary>
        private void UpdateToParameter(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            if (_lookupTableParam == null || _lookupTableParam.IsHidden || ! ParameterIsCompatible)
            {
                _lookupTableParam = null;
                return;
            }
            // Parameter units replace the displayed units only when present; otherwise the
            // configured units stay on display.
            if (_lookupTableParam.IndexArrays[0].Units != null)
            {
                SetVerticalIndexUnits(new LocalizedString(_lookupTableParam.IndexArrays[0].Units));
            }
            if (_lookupTableParam.IndexArrays[1].Units != null)
            {
                SetHorizontalIndexUnits(new LocalizedString(_lookupTableParam.IndexArrays[1].Units));
            }
            if (_lookupTableParam.OutputArray.Units != null)
            {
                SetOutputUnits(new LocalizedString(_lookupTableParam.OutputArray.Units));
            }
			_vertIndexArrayGrid.ParameterName = _lookupTableParam.IndexArrays[0].Name;
			_horzIndexArrayGrid.ParameterName =  _lookupTableParam.IndexArrays[1].Name;
			_outputArrayGrid.ParameterName = _lookupTableParam.OutputArray.Name;
            // The input array has the same length as the name array. A null name leaves a null
            // slot, which IndexChanged treats as unvalued, so highlighting then never happens.
            _inputParameters = new IBasicParameter[_lookupTableParam.InputParameterNames.Length];
            for (int i = 0; i < _lookupTableParam.InputParameterNames.Length; i++)
            {
                if (_lookupTableParam.InputParameterNames[i] != null)
                {
                    _inputParameters[i] = paramDocument.Parameter(_lookupTableParam.InputParameterNames[i]);
                }
            }
            _horzIndexArrayLabel.Enabled = true;
            _vertIndexArrayLabel.Enabled = true;
            _outputArrayLabel.Enabled = true;
            UpdateToParameterSecurity(pollingGroup);
        }

        /// <summary>
        /// If any of the three arrays is read-restricted, highlighting is switched off and the
        /// handlers are detached. Otherwise they are attached and the input parameters join the
        /// polling group.
        /// </summary>
        private void UpdateToParameterSecurity(IParameterPollingGroup pollingGroup)
        {
            if (_lookupTableParam == null)
            {
                return;
            }
            if (_lookupTableParam.IndexArrays[0].IsReadRestricted
                || _lookupTableParam.IndexArrays[1].IsReadRestricted
                || _lookupTableParam.OutputArray.IsReadRestricted)
            {
                _lookupTableParam.IndexArrays[0].ValueUpdated -= IndexChanged;
                _lookupTableParam.IndexArrays[1].ValueUpdated -= IndexChanged;
                // _inputParameters is filled by UpdateToParameter before its first call here, so
                // it is non-null whenever _lookupTableParam is.
                foreach (var inputParameter in _inputParameters)
                {
                    if (inputParameter != null)
                    {
                        inputParameter.ValueUpdated -= IndexChanged;
                        inputParameter.RemoveFromPollingGroup(pollingGroup, this);
                    }
                }
                _horzIndexArrayGrid.HighlightCells = null;
                _vertIndexArrayGrid.HighlightCells = null;
                _outputArrayGrid.HighlightCells = null;
            }
            else
            {
                foreach (var indexArray in _lookupTableParam.IndexArrays)
                {
                    // Removing before adding keeps a single subscription when this runs
                    // repeatedly, for example on each security level change.
                    indexArray.ValueUpdated -= IndexChanged;
                    indexArray.ValueUpdated += IndexChanged;
                }
                foreach (var inputParameter in _inputParameters)
                {
                    if (inputParameter != null)
                    {
                        inputParameter.ValueUpdated -= IndexChanged;
                        inputParameter.ValueUpdated += IndexChanged;
                        inputParameter.AddToPollingGroup(pollingGroup, this);
                    }
                }                
            }
        }

        /// <summary>
        /// Requires exactly two index arrays, one per axis, and the same range mode that the grid
        /// layout was built for.
        /// </summary>
        private bool ParameterIsCompatible
        {
            get
            {
                return _lookupTableParam.IndexArrays.Length == 2 
                    && _lookupTableParam.Descriptor.IsRangeIndexing == _isRangeIndexing;
            }
        }

        /// <summary>
        /// Shared handler for index array and input parameter updates. It recomputes the highlights
        /// only once every input and every index array has a value.
        /// </summary>
        private void IndexChanged(IUpdateValue parameter)
        {
            if (_lookupTableParam == null)
            {
                return;
            }
            foreach (var param in _inputParameters)
            {
                if (param == null || ! param.IsValued)
                {
                    return;
                }
            }
            foreach (var indexArray in _lookupTableParam.IndexArrays)
            {
                if (indexArray == null || ! indexArray.IsValued)
                {
                    return;
                }
            }
            HighlightCells();
        }

        /// <summary>
        /// The index returned by each lookup is treated as the upper of two neighbouring index
        /// entries, and both entries are highlighted. For example, a vertical result of 3 and a
        /// horizontal result of 2 mark vertical rows 2 and 3 and horizontal columns 1 and 2.
        /// </summary>
        private void HighlightCells()
        {
            int vertIndex = _lookupTableParam.IndexArrays[0].AscendingLookup(_inputParameters[0].TextValue, ! _isRangeIndexing);
            int horzIndex = _lookupTableParam.IndexArrays[1].AscendingLookup(_inputParameters[1].TextValue, ! _isRangeIndexing);
            CellReference[] horzIndexHighlightCells = { new CellReference(0, horzIndex - 1), new CellReference(0, horzIndex) };
            CellReference[] vertIndexHighlightCells = { new CellReference(vertIndex - 1, 0), new CellReference(vertIndex, 0) };
            CellReference[] outputHighlightCells;
            // With range indexing the smaller output grid has a single cell between those entries,
            // here (2, 1). Without it the four corner cells (2, 1), (2, 2), (3, 1) and (3, 2) are
            // highlighted.
            if (_isRangeIndexing)
            {
                outputHighlightCells = new [] { new CellReference(vertIndex - 1, horzIndex - 1) };
            }
            else // not range indexing
            {
                outputHighlightCells = new []
                {
                    new CellReference(vertIndex - 1, horzIndex - 1),
                    new CellReference(vertIndex - 1, horzIndex),
                    new CellReference(vertIndex, horzIndex - 1),
                    new CellReference(vertIndex, horzIndex),
                };
            }
            _horzIndexArrayGrid.HighlightCells = horzIndexHighlightCells;
            _vertIndexArrayGrid.HighlightCells = vertIndexHighlightCells;
            _outputArrayGrid.HighlightCells = outputHighlightCells;
        }
        
        /// <summary>
        /// Allows 18 pixels per cell plus the 3D border for the vertical grid and for each output
        /// column. With a border width of 2, a label 28 wide and 4 columns, this gives 28 + 4 + 20
        /// + 4 + 74 = 130.
        /// </summary>
        public int GetMinimumTableWidth()
        {
            int minimumVertIndexUnitWidth = 18 + SystemInformation.Border3DSize.Width;
            int minimumOutputUnitsWidth = 18*Columns + SystemInformation.Border3DSize.Width;
            return _vertIndexArrayLabel.Width + ARRAY_PADDING + minimumVertIndexUnitWidth + ARRAY_PADDING + minimumOutputUnitsWidth;
        }
        
        #endregion // helper methods
        
        
        #region layout overrides

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // Reacts only to bounds changes, which covers both user resizing and the size
            // assignments made by Rows, Columns and the reverts below.
            if (levent.AffectedProperty != null && levent.AffectedProperty.Equals("Bounds"))
            {
                // change layout, if enough space
                if (Width != _size.Width)
                {
                    if (Width >= GetMinimumTableWidth())
                    {
                        // The vertical grid takes the width of one output column, computed from
                        // the output grid's current width. For example, width 276, border 2 and 4
                        // columns give ceil(274 / 4) + 2 = 71.
                        _vertIndexArrayGrid.Width = (int)Math.Ceiling((_outputArrayGrid.Width - SystemInformation.Border3DSize.Width) / (float)Columns) + SystemInformation.Border3DSize.Width;
                        _outputArrayGrid.Left = _vertIndexArrayGrid.Left + _vertIndexArrayGrid.Width + ARRAY_PADDING;
                        _horzIndexArrayGrid.Left = _outputArrayGrid.Left;
                        _horzIndexArrayLabel.Left = _horzIndexArrayGrid.Left;
                        _outputArrayLabel.Left = _outputArrayGrid.Left;
                        // The horizontal index and output grids stretch from their new left edge
                        // to the control's right edge.
                        _horzIndexArrayGrid.Width = Width - _horzIndexArrayGrid.Left;
                        _horzIndexArrayLabel.Width = _horzIndexArrayGrid.Width;
                        _outputArrayGrid.Width = _horzIndexArrayGrid.Width;
                        _outputArrayLabel.Width = _outputArrayGrid.Width;
                        _size.Width = Width;
                    }
                    else
                    {
                        // Too narrow to hold the table, so the width is put back.
                        // ResumeLayout(false) does not run the pending layout, so the revert does
                        // not call this method again.
                        SuspendLayout();
                        Width = _size.Width;
                        ResumeLayout(false);
                    }
                }
                // prevent changing height
                if (Height != _size.Height)
                {
                    SuspendLayout();
                    Height = _size.Height;
                    ResumeLayout(false);
                }
            }
        }

        #endregion // layout overrides


        /// <summary>
        /// Forwards service requests to the parent when the parent is a service provider, and
        /// returns null otherwise, including when there is no parent.
        /// </summary>
        public object GetService(Type serviceType)
        {
            var serviceProvider = Parent as IServiceProvider;
            return serviceProvider == null ? null : serviceProvider.GetService(serviceType);
        }
    }
}
