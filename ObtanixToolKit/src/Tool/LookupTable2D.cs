/*
 * A Windows Forms control that shows a one-index lookup table as two side-by-side single-column
 * grids, index on the left and output on the right, each under a label of name and units. When the
 * parameter document becomes available, the control fetches the table parameter by name and checks
 * that it has one index array and the same range-indexing mode. If it passes, the control points
 * each grid at the index or output array name and then forwards availability to both grids.
 * Updates to the index array or to the table's input parameter highlight the cells around the
 * input's position. OnLayout holds the control to a remembered size kept in _size, and a nested
 * designer reorders properties and supplies smart-tag actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Settings;

namespace Obtanix.ToolKit.Tool
{
    [Designer(typeof(LookupTable2dDesigner))]
    public class LookupTable2D :
        UserControl,
        IParameterDocumentUser,
        IParameterDocumentUserRegistryUser,
        IServiceProvider,
        ILookupTableControl,
        IFormatable,
        IDeviceAssociate,
        ICompatibleTypesFilterProvider
    {
        #region Fields

        private Container _components;
        /// <summary>
        /// Horizontal gap in pixels between the two columns, used both in the minimum width and
        /// when OnLayout splits the width.
        /// </summary>
        private const int ARRAY_PADDING = 4;
        private ArrayGrid _outputArrayGrid;
        private ArrayGrid _indexArrayGrid;
        private OrientableLabel _indexLabel;
        private OrientableLabel _outputLabel;
        private LocalizedString _indexLabelText;
        private LocalizedString _outputLabelText;
        /// <summary>
        /// Units set by the user; ParametersUnavailable restores the displayed units from these.
        /// </summary>
        private LocalizedString _indexUnits;
        private LocalizedString _outputUnits;
        /// <summary>
        /// Units currently shown in the label; UpdateToParameter replaces them with the parameter's
        /// own units without touching _indexUnits.
        /// </summary>
        private LocalizedString _displayedIndexUnits;
        private LocalizedString _displayedOutputUnits;
        /// <summary>
        /// OnLayout snaps Width back to this when a resize is too narrow and restores Height to it
        /// on any bounds change, so height changes only through Rows.
        /// </summary>
        private Size _size; // this is the desired size
        /// <summary>
        /// Starts as a null device and the null parameter name, so DeviceName and ParameterName
        /// return these until they are configured.
        /// </summary>
        private ToolParameterName _toolParameterName = new ToolParameterName((DeviceName)null, Sid.Descriptors.ParameterName.NullParameterName);
        /// <summary>
        /// Parameter whose value is looked up in the index array; null when the table names no
        /// input parameter or after ParametersUnavailable.
        /// </summary>
        private IBasicParameter _inputParameter;
        /// <summary>
        /// Null while unbound, hidden or incompatible; IndexChanged and UpdateToParameterSecurity
        /// return early on null.
        /// </summary>
        private LookupTableParameter _lookupTableParam;
        /// <summary>
        /// In range-indexing mode the output grid has one fewer row than the index grid, and each
        /// output row sits between two index rows.
        /// </summary>
        private bool _isRangeIndexing;

        #endregion

        #region Events

        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event EventHandler IndexLabelChanged;
        public event EventHandler OutputLabelChanged;
        public event EventHandler RowsChanged;
        public event EventHandler UpdateOutputContinuouslyChanged;
        public event EventHandler UpdateIndexContinuouslyChanged;
        public event EventHandler IndexNumberFormatChanged;
        public event EventHandler OutputNumberFormatChanged;
        public event EventHandler HighlightColorChanged;
        public event EventHandler IsRangeIndexingChanged;

        #endregion

        #region Constructors
        public LookupTable2D()
        {
            InitializeComponent();
            InitializeProperties();
        }

        /// <summary>
        /// _isRangeIndexing is written directly and before Rows, without raising its event, because
        /// the Rows setter reads it to size the output grid. Only the first index array descriptor
        /// is used.
        /// </summary>
        public LookupTable2D(LookupTableDescriptor descriptor)
            : this()
        {
            _isRangeIndexing = descriptor.IsRangeIndexing;
            IndexUnitsText = new LocalizedString(descriptor.IndexArrayDescriptors[0].Units);
            OutputUnitsText = new LocalizedString(descriptor.OutputArrayDescriptor.Units);
            IndexLabel = new LocalizedString(descriptor.IndexArrayDescriptors[0].Name.DisplayName);
            OutputLabel = new LocalizedString(descriptor.OutputArrayDescriptor.Name.DisplayName);
            _toolParameterName = new ToolParameterName(descriptor.Name.EscapedName);
            // The cast throws InvalidCastException if the index array's data type descriptor is
            // not an IArrayDescriptor.
            Rows = ((IArrayDescriptor) descriptor.IndexArrayDescriptors[0].DataTypeDescriptor).Size;
            // Continuous updating of each grid follows whether its array is read-only in the
            // descriptor.
            UpdateIndexContinuously = descriptor.IndexArrayDescriptors[0].IsReadOnly;
            UpdateOutputContinuously = descriptor.OutputArrayDescriptor.IsReadOnly;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Runs only on the first disposing call; detaching through ParametersUnavailable with
            // the null polling group unsubscribes IndexChanged before the child controls go away.
            if (IsDisposed == false && disposing)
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
        /// Lays out two 72-pixel columns at x=1 and x=76, each a 28-pixel label over a six-row grid
        /// starting at y=32; both grids start disabled with automatic number format.
        /// </summary>
        private void InitializeComponent()
        {
            _outputArrayGrid = new ArrayGrid();
            _indexArrayGrid = new ArrayGrid();
            _indexLabel = new OrientableLabel();
            _outputLabel = new OrientableLabel();
            SuspendLayout();
            // 
            // _outputArrayGrid
            // 
            _outputArrayGrid.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
            _outputArrayGrid.BackColor = SystemColors.Window;
            _outputArrayGrid.Columns = 1;
            _outputArrayGrid.Enabled = false;
            _outputArrayGrid.GridLineColor = SystemColors.GrayText;
            _outputArrayGrid.Location = new Point(76, 32);
            _outputArrayGrid.Name = "_outputArrayGrid";
            _outputArrayGrid.NumberFormat = new NumberFormat(Tool.NumberFormat.NumberFormats.Auto, 0u);
            _outputArrayGrid.Rows = 6;
            _outputArrayGrid.Size = new Size(72, 112);
            _outputArrayGrid.TabIndex = 2;
            _outputArrayGrid.Text = @"arrayGrid2";
            _outputArrayGrid.UpdateContinuously = false;
            // 
            // _indexArrayGrid
            // 
            _indexArrayGrid.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
            _indexArrayGrid.BackColor = SystemColors.Window;
            _indexArrayGrid.Columns = 1;
            _indexArrayGrid.Enabled = false;
            _indexArrayGrid.GridLineColor = SystemColors.GrayText;
            _indexArrayGrid.Location = new Point(1, 32);
            _indexArrayGrid.Name = "_indexArrayGrid";
            _indexArrayGrid.NumberFormat = new NumberFormat(Tool.NumberFormat.NumberFormats.Auto, 0u);
            _indexArrayGrid.Rows = 6;
            _indexArrayGrid.Size = new Size(72, 112);
            _indexArrayGrid.TabIndex = 1;
            _indexArrayGrid.Text = @"arrayGrid1";
            _indexArrayGrid.UpdateContinuously = false;
            // 
            // _indexLabel
            // 
            _indexLabel.Location = new Point(1, 1);
            _indexLabel.Name = "_indexLabel";
            _indexLabel.Size = new Size(72, 28);
            _indexLabel.TabIndex = 7;
            _indexLabel.Text = @"Index";
            _indexLabel.TextAlign = ContentAlignment.BottomCenter;
            // 
            // _outputLabel
            // 
            _outputLabel.Anchor = ((AnchorStyles.Top | AnchorStyles.Left));
            _outputLabel.Location = new Point(76, 1);
            _outputLabel.Name = "_outputLabel";
            _outputLabel.Size = new Size(72, 28);
            _outputLabel.TabIndex = 8;
            _outputLabel.Text = @"Output";
            _outputLabel.TextAlign = ContentAlignment.BottomCenter;
            // 
            // LookupTable2d
            // 
            Controls.Add(_outputLabel);
            Controls.Add(_indexLabel);
            Controls.Add(_indexArrayGrid);
            Controls.Add(_outputArrayGrid);
            Name = "LookupTable2D";
            Size = new Size(152, 146);
            ResumeLayout(false);
        }

        private void InitializeProperties()
        {
            // Records the designer size of 152 by 146 as the first desired size so OnLayout has a
            // reference before any resize.
            _size = Size;
        }

        [Browsable(false)]
        public bool IsRangeIndexing
        {
            get { return _isRangeIndexing; }
            // Only stores the flag and raises the event; the grids are not resized, so Rows must
            // be set afterwards for the output row count to match the new mode.
            set
            {
                _isRangeIndexing = value;
                IsRangeIndexingChanged?.Invoke(this, new EventArgs());
            }
        }

        #region ToolProperties

        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter."), Category("Data")]
        [Editor(typeof(DeviceNameEditor), typeof(UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                _toolParameterName.DeviceName = value;
                DeviceNameChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// This property is in the Tool category, which designer actions never include,
        /// so make it Data
        /// </summary>
        [Category("Data"), DisplayName(@"Parameter Name")]
        [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts "
                     +
                     "of the name are separated with a period ('.').  Periods within a name are " +
                     "represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Both grids lose their array names here; UpdateToParameter sets them again when
                // parameters next become available.
                _toolParameterName.ParameterName = value;
                _indexArrayGrid.ParameterName = Sid.Descriptors.ParameterName.NullParameterName;
                _outputArrayGrid.ParameterName = Sid.Descriptors.ParameterName.NullParameterName;

                ParameterNameChanged?.Invoke(this, new EventArgs());
            }
        }

        [Category("Appearance")]
        public LocalizedString IndexLabel
        {
            get { return _indexLabelText; }
            set
            {
                _indexLabelText = value;
                // The label combines name and displayed units, e.g. "Pressure (kPa)"; with null
                // units the interpolation gives "Pressure ()".
                _indexLabel.Text = $"{value} ({_displayedIndexUnits})";
                Invalidate();
                IndexLabelChanged?.Invoke(this, new EventArgs());
            }
        }

        [Category("Appearance")]
        public LocalizedString OutputLabel
        {
            get { return _outputLabelText; }
            set
            {
                _outputLabelText = value;
                _outputLabel.Text = $"{value} ({_displayedOutputUnits})";
                Invalidate();
                OutputLabelChanged?.Invoke(this, new EventArgs());
            }
        }

        [Category("Appearance")]
        public LocalizedString IndexUnitsText
        {
            get { return _indexUnits; }
            set
            {
                _indexUnits = value;
                // Goes through SetIndexUnits so the same display path serves both configured and
                // parameter-supplied units.
                SetIndexUnits(value);
            }
        }

        /// <summary>
        /// Changes only the displayed units and label text, leaving the configured _indexUnits as
        /// they are.
        /// </summary>
        private void SetIndexUnits(LocalizedString units)
        {
            _displayedIndexUnits = units;
            _indexLabel.Text = $"{_indexLabelText} ({_displayedIndexUnits})";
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
            _outputLabel.Text = $"{_outputLabelText} ({_displayedOutputUnits})"; 
            Invalidate();
        }
        
        /// <summary>
        /// the output has one fewer row when range indexing
        /// </summary>
        [Browsable(false)]
        public int Rows
        {
            // The index grid is the source of truth for the row count.
            get { return _indexArrayGrid.Rows; }
            set
            {
                // In range-indexing mode value must be at least 2, because the offset below
                // divides by the output row count.
                SuspendLayout();
                var oldHeight = _indexArrayGrid.Height;

                _indexArrayGrid.Rows = value;
                // Example: Rows = 5 with range indexing gives 5 index rows and 4 output rows.
                _outputArrayGrid.Rows = _isRangeIndexing ? value - 1 : value;
                // Shifting the output grid down by half an output row height puts each output row
                // between two index rows; with a 112-pixel output grid and 4 rows the shift is
                // 112/4/2 = 14 pixels.
                _outputArrayGrid.Top = _indexArrayGrid.Top + (_isRangeIndexing ? _outputArrayGrid.Height/_outputArrayGrid.Rows/2 : 0);

                // _size is updated before Height is assigned so the OnLayout pass triggered by the
                // height change finds them equal and does not revert it.
                _size.Height = Height + (_indexArrayGrid.Height - oldHeight);

                Height = _size.Height;

                ResumeLayout(false);
                RowsChanged?.Invoke(this, new EventArgs());
            }
        }

        [Category("Behavior")]
        public bool UpdateIndexContinuously
        {
            get { return _indexArrayGrid.UpdateContinuously; }
            set
            {
                _indexArrayGrid.UpdateContinuously = value;
                UpdateIndexContinuouslyChanged?.Invoke(this, new EventArgs());
            }
        }

        [Category("Behavior")]
        public bool UpdateOutputContinuously
        {
            get { return _outputArrayGrid.UpdateContinuously; }
            set
            {
                _outputArrayGrid.UpdateContinuously = value;
                UpdateOutputContinuouslyChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sets both grids, but the getter reports only the index grid's format; both change events
        /// are raised.
        /// </summary>
        [Browsable(false)]
        public NumberFormat NumberFormat
        {
            get { return _indexArrayGrid.NumberFormat; }
            set
            {
                _indexArrayGrid.NumberFormat = value;
                _outputArrayGrid.NumberFormat = value;
                IndexNumberFormatChanged?.Invoke(this, new EventArgs());
                OutputNumberFormatChanged?.Invoke(this, new EventArgs());
            }
        }
        
        [Category("Appearance")]
        public NumberFormat IndexNumberFormat
        {
            get { return _indexArrayGrid.NumberFormat; }
            set
            {
                _indexArrayGrid.NumberFormat = value;
                IndexNumberFormatChanged?.Invoke(this, new EventArgs());
            }
        }
        
        [Category("Appearance")]
        public NumberFormat OutputNumberFormat
        {
            get { return _outputArrayGrid.NumberFormat; }
            set
            {
                _outputArrayGrid.NumberFormat = value;
                OutputNumberFormatChanged?.Invoke(this, new EventArgs());
            }
        }

        [Category("Appearance")]
        public SerializableColor HighlightColor
        {
            // The getter reads the output grid's colour, though the setter writes both.
            get { return _outputArrayGrid.HighlightColor; }
            set
            {
                _indexArrayGrid.HighlightColor = value;
                _outputArrayGrid.HighlightColor = value;
                HighlightColorChanged?.Invoke(this, new EventArgs());
            }
        }

        //Not an EditorBrowsable attribute, because we want browsable in the code generation designer, but not in VS
        public bool ReadOnly
        {
            get { return _indexArrayGrid.ReadOnly; }
            set
            {
                _indexArrayGrid.ReadOnly = value;
                _outputArrayGrid.ReadOnly = value;
            }
        }

        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // Offers only lookup-table descriptors with exactly one index array and the same
                // range-indexing mode, the same test ParameterIsCompatible applies to the live
                // parameter. The lambda reads _isRangeIndexing each time it runs.
                return CompatibleParameterDescriptorsProvider.FilterOnLookupTableType(descriptor => ((LookupTableDescriptor)descriptor).IndexCount == 1 && ((LookupTableDescriptor)descriptor).IsRangeIndexing == _isRangeIndexing);
            }
        }
        #endregion

        public bool CommitValue()
        {
            // The output grid commits first; because && short-circuits, a false result there
            // leaves the index grid uncommitted.
            return _outputArrayGrid.CommitValue() && _indexArrayGrid.CommitValue();
        }

        public void HighlightDifferences(LookupTableParameter otherTableParam)
        {
            // Returns without changing highlights when either table is missing or the two tables
            // differ in size.
            if (_lookupTableParam == null || otherTableParam == null ||
                !_lookupTableParam.Value.SizeEquals(otherTableParam.Value))
            {
                return;
            }
            //2d tables have only one index
            var indexDifferences = _lookupTableParam.IndexArrays[0].GetDifferenceIndexes(otherTableParam.IndexArrays[0]);
            var outputDifferences = _lookupTableParam.OutputArray.GetDifferenceIndexes(otherTableParam.OutputArray);

            // Overwrites whatever HighlightColor was set with yellow for both grids.
            _indexArrayGrid.HighlightColor = new SerializableColor(Color.Yellow);
            _outputArrayGrid.HighlightColor = _indexArrayGrid.HighlightColor;

            _indexArrayGrid.HighlightCells = GetDifferenceCells(indexDifferences);
            _outputArrayGrid.HighlightCells = GetDifferenceCells(outputDifferences);
        }

        /// <summary>
        /// Both grids have a single column, so each difference index is paired with 0; e.g. [2, 5]
        /// becomes cells (2, 0) and (5, 0). An empty array gives no highlighted cells.
        /// </summary>
        private CellReference[] GetDifferenceCells(int[] indexes)
        {
            var cells = new List<CellReference>();
            foreach (var x in indexes)
            {
                cells.Add(new CellReference(x, 0));
            }
            return cells.ToArray();
        }

        #region IParameterDocumentUser Members

        /// <summary>
        /// The order matters: UpdateToParameter sets the grids' array names before the grids
        /// receive availability and bind to them.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _lookupTableParam = paramDocument.GetTableParameter(_toolParameterName.ParameterName);
            UpdateToParameter(paramDocument, pollingGroup);

            _indexArrayGrid.ParametersAvailable(paramDocument, pollingGroup);
            _outputArrayGrid.ParametersAvailable(paramDocument, pollingGroup);
        }

        /// <summary>
        /// Also called from Dispose. Restores configured units, disables the labels and drops both
        /// references so that any late IndexChanged call returns early.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            _indexArrayGrid.ParametersUnavailable(pollingGroup);
            _outputArrayGrid.ParametersUnavailable(pollingGroup);
            SetIndexUnits(_indexUnits);
            SetOutputUnits(_outputUnits);

            _indexLabel.Enabled = false;
            _outputLabel.Enabled = false;
            if (_inputParameter != null)
            {
                _inputParameter.ValueUpdated -= IndexChanged;

                _inputParameter.RemoveFromPollingGroup(pollingGroup, this);
                _inputParameter = null;
            }
            if (_lookupTableParam != null)
            {
                // Guards the index array before unsubscribing, since the handler was attached to
                // it only when a compatible table was bound.
                if (_lookupTableParam.IndexArrays[0] != null)
                {
                    _lookupTableParam.IndexArrays[0].ValueUpdated -= IndexChanged;
                }
                _lookupTableParam = null;
            }
        }

        /// <summary>
        /// Read restrictions may differ at the new level, so subscriptions and highlights are
        /// re-evaluated before the grids react.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            UpdateToParameterSecurity(pollingGroup);
            _indexArrayGrid.SecurityLevelChanged(pollingGroup);
            _outputArrayGrid.SecurityLevelChanged(pollingGroup);
        }
        #endregion

        #region IParameterDocumentUserRegistryUser Members

        /// <summary>
        /// Lets the registry hand this control the parameter document and polling group through the
        /// IParameterDocumentUser calls.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #endregion

        private void UpdateToParameter(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            // Short-circuiting keeps ParameterIsCompatible from running on a null table. Any
            // rejected table is cleared so the rest of the control treats it as unbound.
            if (_lookupTableParam == null || _lookupTableParam.IsHidden || !ParameterIsCompatible)
            {
                _lookupTableParam = null;
                return;
            }

            // Units from the parameter replace the displayed units only when the parameter
            // supplies them; otherwise the configured units stay.
            if (_lookupTableParam.IndexArrays[0].Units != null)
            {
                SetIndexUnits(new LocalizedString(_lookupTableParam.IndexArrays[0].Units));
            }
            if (_lookupTableParam.OutputArray.Units != null)
            {
                SetOutputUnits(new LocalizedString(_lookupTableParam.OutputArray.Units));
            }

            _indexArrayGrid.ParameterName = _lookupTableParam.IndexArrays[0].Name;
            _outputArrayGrid.ParameterName = _lookupTableParam.OutputArray.Name;

            // With no first input parameter name, _inputParameter stays as it was and IndexChanged
            // will not highlight while it is null.
            if (_lookupTableParam.InputParameterNames[0] != null)
            {
                _inputParameter = paramDocument.Parameter(_lookupTableParam.InputParameterNames[0]);
            }

            _indexLabel.Enabled = true;
            _outputLabel.Enabled = true;

            // Hooks up update handlers, depending on read restrictions.
            UpdateToParameterSecurity(pollingGroup);
        }

        private void UpdateToParameterSecurity(IParameterPollingGroup pollingGroup)
        {
            if (_lookupTableParam == null)
            {
                return;
            }
            // If either array is read-restricted, handlers are detached, the input leaves the
            // polling group and existing highlights are cleared.
            if (_lookupTableParam.IndexArrays[0].IsReadRestricted || _lookupTableParam.OutputArray.IsReadRestricted)
            {
                _lookupTableParam.IndexArrays[0].ValueUpdated -= IndexChanged;
                if (_inputParameter != null)
                {
                    _inputParameter.ValueUpdated -= IndexChanged;
                    _inputParameter.RemoveFromPollingGroup(pollingGroup, this);
                }
                _indexArrayGrid.HighlightCells = null;
                _outputArrayGrid.HighlightCells = null;
            }
            else
            {
                // Removing before adding keeps repeated calls, from ParametersAvailable and
                // SecurityLevelChanged, from stacking duplicate handlers.
                _lookupTableParam.IndexArrays[0].ValueUpdated -= IndexChanged;
                _lookupTableParam.IndexArrays[0].ValueUpdated += IndexChanged;
                if (_inputParameter != null)
                {
                    _inputParameter.ValueUpdated -= IndexChanged;
                    _inputParameter.ValueUpdated += IndexChanged;
                    // The input parameter joins the polling group with this control as the user;
                    // ParametersUnavailable and the restricted branch remove it again.
                    _inputParameter.AddToPollingGroup(pollingGroup, this);
                }
            }
        }

        private bool ParameterIsCompatible 
        {
            // Dereferences _lookupTableParam, so callers check it for null first.
            get { return _lookupTableParam.IndexArrays.Length == 1 && _lookupTableParam.Descriptor.IsRangeIndexing == _isRangeIndexing; }
        }

        /// <summary>
        /// Handles updates from both the index array and the input parameter; highlighting needs a
        /// bound table, a valued index array and a valued input.
        /// </summary>
        private void IndexChanged(IUpdateValue parameter)
        {
            if (_lookupTableParam == null)
            {
                return;
            }
            if (_lookupTableParam.IndexArrays[0] == null || !_lookupTableParam.IndexArrays[0].IsValued)
            {
                return;
            }
            if (_inputParameter == null || !_inputParameter.IsValued)
            {
                return;
            }
            HighlightCells();
        }

        private void HighlightCells()
        {
            // The second argument is true only when not range indexing. The returned position is
            // used as the upper of two adjacent rows.
            var index = _lookupTableParam.IndexArrays[0].AscendingLookup(_inputParameter.TextValue, !_isRangeIndexing);
            // Example: a position of 3 highlights index rows 2 and 3.
            var indexSelection = new[] { new CellReference(index - 1, 0), new CellReference(index, 0) };
            _indexArrayGrid.HighlightCells = indexSelection;
            // In range-indexing mode output row k lies between index rows k and k+1, so only row
            // position-1 is marked; otherwise the output grid mirrors the index pair.
            _outputArrayGrid.HighlightCells = _isRangeIndexing ? new[] { new CellReference(index - 1, 0) } : indexSelection;
        }

        public int GetMinimumTableWidth()
        {
            // Each of the two columns needs 18 pixels plus a 3D border, plus the gap; with a
            // border width of 2 that is (18 + 2) * 2 + 4 = 44.
            return (18 + SystemInformation.Border3DSize.Width)* 2  + ARRAY_PADDING;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // Only changes to Bounds are handled; other layout causes leave sizes alone.
            if (levent.AffectedProperty != null && levent.AffectedProperty.Equals("Bounds"))
            {
                if (Width != _size.Width)
                {
                    if (Width >= GetMinimumTableWidth())
                    {
                        // Integer division splits the width evenly; Width 152 gives (152 - 4) / 2
                        // = 74 per column, the output column starting at 78. An odd remainder is
                        // dropped.
                        int column_space = (Width - ARRAY_PADDING)/2;

                        _indexArrayGrid.Width = column_space;
                        _outputArrayGrid.Width = column_space;
                        _indexLabel.Width = column_space;
                        _outputLabel.Width = column_space;

                        _outputLabel.Left = _indexLabel.Width + ARRAY_PADDING;
                        _outputArrayGrid.Left = _outputLabel.Left;

                        _size.Width = Width;
                    }
                    else
                    {
                        // A width below the minimum reverts to the last accepted width; the
                        // suspend and ResumeLayout(false) pair keeps this correction from running
                        // a nested layout pass at once.
                        SuspendLayout();
                        Width = _size.Width;
                        ResumeLayout(false);
                    }
                }

                if (Height != _size.Height)
                {
                    SuspendLayout();
                    // Height is always restored to the value stored by Rows, so direct height
                    // changes do not stick.
                    Height = _size.Height;
                    ResumeLayout(false);
                }
            }
        }

        #region IServiceProvider Members

        public object GetService(Type serviceType)
        {
            // Delegates to the parent control when it is a service provider; with no parent, or
            // one that is not, the result is null.
            var provider = Parent as IServiceProvider;
            if (provider == null)
            {
                return null;
            }
            return provider.GetService(serviceType);
        }
        #endregion
    }

    /// <summary>
    /// Designer that gives LookupTable2D its smart-tag action list and its designer property order.
    /// </summary>
    class LookupTable2dDesigner : ShareableControlDesigner
    {
        private DesignerActionListCollection _actionLists;

        public LookupTable2dDesigner()
        {
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Turns off designer drag-and-drop into this control after the base designer is set
            // up.
            EnableDragDrop(false);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // The action list collection is built once and reused on later reads.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new LookupTable2DActionList(Component));
                }
                return _actionLists;
            }
        }

        /// <summary>
        /// Make sure that properties appear in sorted order in designer actions. 
        /// This is necessary because the group property is only in the ActionList description, not the actual property
        /// </summary>
        /// <param name="properties"></param>
        protected override void PostFilterProperties(IDictionary properties)
        {
            string[] propertyNames = {
                                         "Size","Location","ParameterName","DeviceName",
                                         "IndexLabel","OutputLabel","IndexNumberFormat","OutputNumberFormat",
                                         "UpdateIndexContinuously","UpdateOutputContinuously","HighlightColor","IndexUnitsText","OutputUnitsText",
                                         "Width","Height","Top","Left"
                                     };
            // Values are copied out before Clear because clearing drops them.
            PropertyDescriptor[] values = new PropertyDescriptor[propertyNames.Length];

            for (int i = 0; i < propertyNames.Length; i++)
                values[i] = (PropertyDescriptor) properties[propertyNames[i]];

            // Afterwards only the 17 listed names remain, in this order; a listed name absent from
            // the input is stored with a null value.
            properties.Clear();

            for (int i = 0; i < propertyNames.Length; i++)
                properties[propertyNames[i]] = values[i];

            base.PostFilterProperties(properties);
        }

        private class LookupTable2DActionList :
            ParameterNameShareableDesignerActionList
        {
            LookupTable2D _lookupTable2D;
            public LookupTable2DActionList(IComponent component) : base(component)
            {
                // The component must be a LookupTable2D; any other type leaves the field null and
                // GetSortedActionItems would throw.
                _lookupTable2D = component as LookupTable2D;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                var items = new DesignerActionItemCollection();
                
                // Each label item appears only when that label has no localization index, so
                // localized labels are not offered for plain-text editing here.
                if (string.IsNullOrEmpty(_lookupTable2D.IndexLabel.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("IndexLabel", "Index Label", "Appearance"));
                }
                if (string.IsNullOrEmpty(_lookupTable2D.OutputLabel.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("OutputLabel", "Output Label", "Appearance"));
                }
                items.Add(new DesignerActionPropertyItem("ParameterName", "Parameter Name", "Data"));
                items.Add(new DesignerActionPropertyItem("UpdateIndexContinuously", "Update Index Continuously", "Behavior"));
                items.Add(new DesignerActionPropertyItem("UpdateOutputContinuously", "Update Output Continuously", "Behavior"));
                // Points at a ShareControl method that this action list must provide.
                items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));
                return items;
            }

            [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
            public ParameterName ParameterName
            {
                get { return _lookupTable2D.ParameterName; }
                set { _lookupTable2D.ParameterName = value; }
            }

            public bool UpdateOutputContinuously
            {
                get { return _lookupTable2D.UpdateOutputContinuously; }
                set { _lookupTable2D.UpdateOutputContinuously = value; }
            }

            public bool UpdateIndexContinuously
            {
                get { return _lookupTable2D.UpdateIndexContinuously; }
                set { _lookupTable2D.UpdateIndexContinuously = value; }
            }

            public string OutputLabel
            {
                get { return _lookupTable2D.OutputLabel.ToString(); }
                // Typed text is wrapped in a new LocalizedString, and the control's setter
                // rebuilds the label text with the current units.
                set { _lookupTable2D.OutputLabel = new LocalizedString(value); }
            }

            public string IndexLabel
            {
                get { return _lookupTable2D.IndexLabel.ToString(); }
                set { _lookupTable2D.IndexLabel = new LocalizedString(value); }
            }
        }
    }
}
