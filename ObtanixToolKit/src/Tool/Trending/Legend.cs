/*
 * A Windows Forms user control that lists a set of plots in a read-only grid, one row per plot,
 * with a colour swatch or state icon, label, live value, units and scale limits. SetPlots binds
 * the control to an observable collection. From then on the control tracks collection adds,
 * removes, resets and moves, and each plot's property and scale changes, to keep the rows in step.
 * Each row holds its plot in Tag, and every lookup goes through that reference. The live value
 * column is filled only when the host calls UpdateDynamicDisplay. Grid selection and double-clicks
 * are raised again as SelectedPlotChanged and DoubleClick, with the control as sender.
 */
namespace Obtanix.ToolKit.Tool.Trending
{
    using System;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Obtanix.ToolKit.Properties;
    using static Obtanix.ToolKit.Tool.Trending.DataLogging.ParameterValueLog;

    class Legend : UserControl
    {
    #region Constructor

    public Legend()
    {
      InitializeComponent();
    }

    #endregion Constructor

    #region Public methods

    /// <summary>
    /// Handlers are detached from the old collection and its plots first, so those plots stop
    /// writing into this grid. UpdateLegend runs before the collection handler is attached, and it
    /// subscribes ScaleChanged itself. That is why the loop below adds only PropertyChanged.
    /// </summary>
    public void SetPlots(ObservableCollection<Plot> plots)
    {
      _plotCollection.CollectionChanged -= this.PlotCollectionChanged;
      foreach (Plot plot in _plotCollection)
      {
        plot.ScaleChanged -= this.PlotScaleChanged;
        plot.PropertyChanged -= this.PlotPropertyChanged;
      }

      _plotCollection = plots;
      UpdateLegend();

      _plotCollection.CollectionChanged += this.PlotCollectionChanged;
      foreach (Plot plot in _plotCollection)
      {
        plot.PropertyChanged += this.PlotPropertyChanged;
      }
    }

    /// <summary>
    /// The grid has MultiSelect off, so at most one row is selected. Returns null when nothing is
    /// selected or the row's Tag is not a Plot.
    /// </summary>
    public Plot SelectedPlot
    {
      get
      {
        if (_dataGridView.SelectedRows.Count > 0)
        {
          return (_dataGridView.SelectedRows[0].Tag as Plot);
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Hides the base property. Setting it also recolours the grid so a disabled legend looks
    /// greyed: the background and selection become the Control colour and the text becomes
    /// ContrastControlDark, so a selected row no longer stands out.
    /// </summary>
    public bool Enabled
    {
      get
      {
        return base.Enabled;
      }
      set
      {
        base.Enabled = value;

        _dataGridView.BackgroundColor =
          value ? SystemColors.Window : SystemColors.Control;
        _dataGridView.DefaultCellStyle.BackColor =
          value ? SystemColors.Window : SystemColors.Control;
        _dataGridView.DefaultCellStyle.ForeColor =
          value ? SystemColors.WindowText : ControlPaint.ContrastControlDark;
        _dataGridView.DefaultCellStyle.SelectionBackColor =
          value ? SystemColors.Highlight : SystemColors.Control;
        _dataGridView.DefaultCellStyle.SelectionForeColor =
          value ? SystemColors.HighlightText : ControlPaint.ContrastControlDark;
      }
    }
    /// <summary>
    /// Writes only the value cell of each row and leaves every other column alone. Plots without a
    /// row are skipped. GetRow scans every row, so each call costs plots × rows comparisons.
    /// </summary>
    public void UpdateDynamicDisplay()
    {
      foreach (Plot plot in _plotCollection)
      {
        DataGridViewRow row = GetRow(plot);
        if (row != null)
        {
          _dataGridView[_valueColumn.Index, row.Index].Value = plot.CurrentValueAsString;
        }
      }
    }
    #endregion Public Methods

    #region Private methods

    /// <summary>
    /// Rebuilds every row from the collection while keeping the current row's plot selected and the
    /// scroll position where it was.
    /// </summary>
    private void UpdateLegend()
    {
      Plot selectedPlot = null;
      if (_dataGridView.CurrentRow != null)
      {
        selectedPlot = _dataGridView.CurrentRow.Tag as Plot;
      }

      // Read before Rows.Clear, which resets it. The value is -1 when the grid has no rows.
      int firstDisplayedScrollingRowIndex = _dataGridView.FirstDisplayedScrollingRowIndex;

      _dataGridView.ClearSelection();
      _dataGridView.Rows.Clear();
      foreach (Plot plot in _plotCollection)
      {
        plot.ScaleChanged += this.PlotScaleChanged;

        int index = _dataGridView.Rows.Add(GetRowData(plot));
        _dataGridView.Rows[index].Tag = plot;
        _dataGridView.Rows[index].Selected = plot == selectedPlot;
      }

      // If the collection shrank, the saved index can be past the new last row. Setting it then
      // throws, and the empty catch lets the rebuild finish at the default scroll.
      if (firstDisplayedScrollingRowIndex > -1)
      {
        try
        {
          _dataGridView.FirstDisplayedScrollingRowIndex = firstDisplayedScrollingRowIndex;
        }
        catch { }
      }
    }

    /// <summary>
    /// The order must match the column order: image, name, value, units, minimum, maximum. The
    /// value cell starts empty until UpdateDynamicDisplay fills it. The trailing fill column gets
    /// no data.
    /// </summary>
    private object[] GetRowData(Plot plot)
    {
      var data = new System.Collections.Generic.List<object>();
      data.Add(GetPlotImage(plot));
      data.Add(plot.Label);
      data.Add(string.Empty);
      data.Add(plot.Units);
      data.Add(plot.ScaleLow);
      data.Add(plot.ScaleHigh);
      return data.ToArray();
    }

    /// <summary>
    /// Error and NotAuthorized states show resource icons instead of the plot colour.
    /// </summary>
    private Image GetPlotImage(Plot plot)
    {
      switch(plot.State)
      {
        case ParameterValueLogState.Error:
          return (Resources.Error);
        case ParameterValueLogState.NotAuthorized:
          return(Resources.Lock);
        default:
          // DrawRectangle covers width + 1 pixels, so the 24×15 outline spans pixels 0 to 24 and 0
          // to 15. That fits exactly inside the 25×16 bitmap.
          Bitmap bmp = new Bitmap(25, 16);
          Graphics g = Graphics.FromImage(bmp);
          Rectangle r = new Rectangle(0, 0, 24, 15);
          g.FillRectangle(new SolidBrush(plot.Color.DrawingColor), r);
          g.DrawRectangle(new Pen(Color.Black), r);
          return bmp;
      }
    }

    /// <summary>
    /// Matches by reference on Tag. Returns null when the plot has no row.
    /// </summary>
    private DataGridViewRow GetRow(Plot plot)
    {
      foreach (DataGridViewRow row in _dataGridView.Rows)
      {
        if (row.Tag == plot)
        {
          return row;
        }
      }
      return null;
    }

    /// <summary>
    /// Replaces all cells, so the swatch and state icon follow a colour or state change. The value
    /// cell becomes empty again until the next UpdateDynamicDisplay.
    /// </summary>
    private void UpdateRow(Plot plot)
    {
      DataGridViewRow row = GetRow(plot);
      if (row != null)
      {
        row.SetValues(GetRowData(plot));
      }
    }

    #endregion Private methods

    #region Event handlers
    /// <summary>
    /// Only the minimum and maximum cells change. The value and image cells keep their contents.
    /// </summary>
    private void PlotScaleChanged(object sender, EventArgs e)
    {
      Plot plot = (sender as Plot);
      if (plot == null)
      {
        return;
      }
      DataGridViewRow row = GetRow(plot);
      if (row != null)
      {
        _dataGridView[_minColumn.Index, row.Index].Value = plot.ScaleLow;
        _dataGridView[_maxColumn.Index, row.Index].Value = plot.ScaleHigh;
      }
    }

    private void PlotPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      UpdateRow(sender as Plot);
    }

    /// <summary>
    /// An ObservableCollection raises one event per inserted or removed item, so Add and Remove
    /// read only the first entry. Reset and Move fall back to a full rebuild.
    /// </summary>
    private void PlotCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
        {
          Plot plot = (Plot) e.NewItems[0];
          int index = _dataGridView.Rows.Add(GetRowData(plot));
          _dataGridView.Rows[index].Tag = plot;
          // The grid may already have selected a row added to an empty grid. Clearing it first
          // makes the assignment below an actual change, so SelectionChanged fires and
          // SelectedPlotChanged reaches listeners.
          if (index == 0)
          {
            _dataGridView.Rows[index].Selected = false;
          }
          // The newly added plot becomes the selection. With MultiSelect off, this drops any
          // previous selection.
          _dataGridView.Rows[index].Selected = true;

          plot.ScaleChanged += this.PlotScaleChanged;
          plot.PropertyChanged += this.PlotPropertyChanged;
          break;
        }
        case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
        {
          // Handlers are detached before the row goes, so a plot removed from the legend no longer
          // updates it.
          Plot plot = (Plot) e.OldItems[0];

          plot.ScaleChanged -= this.PlotScaleChanged;
          plot.PropertyChanged -= this.PlotPropertyChanged;

          _dataGridView.Rows.Remove(GetRow(plot));
          if (_dataGridView.Rows.Count == 0)
          {
            // If the grid goes empty through deletion of 
            // the last row there is no Selectionchanged event 
            // to trigger clearing the status display.
            SignalSelectionChanged(this, EventArgs.Empty);
          }
          break;
        }
        case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
          UpdateLegend();
          break;

        case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
          UpdateLegend();
          break;
      }
    }

    /// <summary>
    /// Always raises with this control as sender, whatever sender it was given.
    /// </summary>
    private void SignalSelectionChanged(object sender, EventArgs e)
    {
      if (SelectedPlotChanged != null)
      {
        SelectedPlotChanged(this, e);
      }
    }

    private void _dataGridView_SelectionChanged(object sender, EventArgs e)
    {
      SignalSelectionChanged(sender, e);
    }

    /// <summary>
    /// A right-click does not normally move the selection, so this makes the row under the pointer
    /// current and, through full-row selection, selected. Negative indices are header cells and are
    /// ignored.
    /// </summary>
    private void _dataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
    {
      if ((e.Button == MouseButtons.Right) && (e.ColumnIndex >= 0) && (e.RowIndex >= 0))
      {
        _dataGridView.CurrentCell = _dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
      }
    }

    /// <summary>
    /// Raised with the legend as sender rather than the inner grid.
    /// </summary>
    private void _dataGridView_DoubleClick(object sender, EventArgs e)
    {
      if (DoubleClick != null)
      {
        DoubleClick(this, e);
      }
    }
    #endregion Event handlers

    #region Event declarations

    public event EventHandler SelectedPlotChanged;

    /// <summary>
    /// Declared new to hide Control.DoubleClick, because clicks land on the docked grid, not on
    /// this control.
    /// </summary>
    public new event EventHandler DoubleClick;

    #endregion Event declarations

    #region Disposing

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      // Unsubscribing here stops a collection that outlives the control from keeping it
      // referenced.
      _plotCollection.CollectionChanged -= this.PlotCollectionChanged;

      base.Dispose(disposing);
    }
    #endregion Disposing

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
          System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
          System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
          System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
          System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
          this._dataGridView = new System.Windows.Forms.DataGridView();
          this._imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
          this._nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
          this._valueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
          this._unitsColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
          this._minColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
          this._maxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
          this._lastColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
          this.dataGridViewImageColumn1 = new System.Windows.Forms.DataGridViewImageColumn();
          ((System.ComponentModel.ISupportInitialize)(this._dataGridView)).BeginInit();
          this.SuspendLayout();
          // 
          // _dataGridView
          // 
          this._dataGridView.AllowUserToAddRows = false;
          this._dataGridView.AllowUserToDeleteRows = false;
          this._dataGridView.AllowUserToResizeRows = false;
          dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
          this._dataGridView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
          this._dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
          this._dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
          this._dataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
          this._dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._imageColumn,
            this._nameColumn,
            this._valueColumn,
            this._unitsColumn,
            this._minColumn,
            this._maxColumn,
            this._lastColumn});
          this._dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
          this._dataGridView.Location = new System.Drawing.Point(0, 0);
          this._dataGridView.MultiSelect = false;
          this._dataGridView.Name = "_dataGridView";
          this._dataGridView.ReadOnly = true;
          this._dataGridView.RowHeadersVisible = false;
          this._dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
          this._dataGridView.Size = new System.Drawing.Size(635, 69);
          this._dataGridView.TabIndex = 0;
          this._dataGridView.DoubleClick += new System.EventHandler(this._dataGridView_DoubleClick);
          this._dataGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this._dataGridView_CellMouseDown);
          this._dataGridView.SelectionChanged += new System.EventHandler(this._dataGridView_SelectionChanged);
          // 
          // _imageColumn
          // 
          this._imageColumn.HeaderText = "";
          this._imageColumn.MinimumWidth = 30;
          this._imageColumn.Name = "_imageColumn";
          this._imageColumn.ReadOnly = true;
          this._imageColumn.Width = 30;
          // 
          // _nameColumn
          // 
          this._nameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
          this._nameColumn.HeaderText = "Name";
          this._nameColumn.Name = "_nameColumn";
          this._nameColumn.ReadOnly = true;
          this._nameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
          this._nameColumn.Width = 41;
          // 
          // _valueColumn
          // 
          dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
          this._valueColumn.DefaultCellStyle = dataGridViewCellStyle2;
          this._valueColumn.HeaderText = "Value";
          this._valueColumn.Name = "_valueColumn";
          this._valueColumn.ReadOnly = true;
          this._valueColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
          this._valueColumn.Width = 65;
          // 
          // _unitsColumn
          // 
          this._unitsColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
          this._unitsColumn.HeaderText = "Units";
          this._unitsColumn.Name = "_unitsColumn";
          this._unitsColumn.ReadOnly = true;
          this._unitsColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
          this._unitsColumn.Width = 37;
          // 
          // _minColumn
          // 
          dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
          this._minColumn.DefaultCellStyle = dataGridViewCellStyle3;
          this._minColumn.HeaderText = "Minimum";
          this._minColumn.Name = "_minColumn";
          this._minColumn.ReadOnly = true;
          this._minColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
          this._minColumn.Width = 65;
          // 
          // _maxColumn
          // 
          dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
          this._maxColumn.DefaultCellStyle = dataGridViewCellStyle4;
          this._maxColumn.HeaderText = "Maximum";
          this._maxColumn.Name = "_maxColumn";
          this._maxColumn.ReadOnly = true;
          this._maxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
          this._maxColumn.Width = 65;
          // 
          // _lastColumn
          // 
          this._lastColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
          this._lastColumn.HeaderText = "";
          this._lastColumn.Name = "_lastColumn";
          this._lastColumn.ReadOnly = true;
          this._lastColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
          // 
          // dataGridViewImageColumn1
          // 
          this.dataGridViewImageColumn1.HeaderText = "";
          this.dataGridViewImageColumn1.MinimumWidth = 30;
          this.dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
          this.dataGridViewImageColumn1.ReadOnly = true;
          this.dataGridViewImageColumn1.Width = 30;
          // 
          // Legend
          // 
          this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.Controls.Add(this._dataGridView);
          this.Name = "Legend";
          this.Size = new System.Drawing.Size(635, 69);
          ((System.ComponentModel.ISupportInitialize)(this._dataGridView)).EndInit();
          this.ResumeLayout(false);

    }

    #endregion Component Designer generated code

    /// <summary>
    /// Starts as an empty collection so that SetPlots and Dispose can unsubscribe before any plots
    /// have been given.
    /// </summary>
    private ObservableCollection<Plot> _plotCollection = new ObservableCollection<Plot>();
    private System.ComponentModel.IContainer components;
    private DataGridView _dataGridView;
    private DataGridViewImageColumn _imageColumn;
    private DataGridViewTextBoxColumn _nameColumn;
    private DataGridViewTextBoxColumn _valueColumn;
    private DataGridViewTextBoxColumn _unitsColumn;
    private DataGridViewTextBoxColumn _minColumn;
    private DataGridViewTextBoxColumn _maxColumn;
    private DataGridViewTextBoxColumn _lastColumn;
    /// <summary>
    /// Created in InitializeComponent, but not added to the grid's columns.
    /// </summary>
    private DataGridViewImageColumn dataGridViewImageColumn1;
  }
}
