/*
 * Code-behind for a two-pane container that places Panel1 and Panel2 in rows and columns 0 to 2 of
 * a grid, with a GridSplitter between them. The panels are stacked top and bottom when Orientation
 * is Vertical, and side by side otherwise. Changing either panel or the orientation rebuilds the
 * grid's children and resets the third row and column. PanelsSize applies row or column sizes from
 * strings. When Panel1 resizes, the current grid sizes are written back to PanelsSize under a
 * flag, so that write-back does not reapply them. Panel2's minimum sizes are captured when it
 * initializes, and only the one along the split is kept.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Design;

namespace Obtanix.ToolKit.WpfUtility
{
  public partial class SplitContainer
  {
    /// <summary>
    /// A single splitter instance is created here and reused; SetOrientedLayout clears the grid and
    /// re-adds it each time.
    /// </summary>
    GridSplitter _splitter;
    /// <summary>
    /// Set while Panel1_SizeChanged writes PanelsSize, so the changed callback skips
    /// SetInitialPanelsSize and the grid is not resized from its own snapshot.
    /// </summary>
    bool _sizeChangedWithSplitter;
    /// <summary>
    /// Panel2's own minimum sizes as captured on its Initialized event. SizeCells restores one of
    /// them and zeroes the other, depending on orientation.
    /// </summary>
    double _panel2MinHeight;
    double _panel2MinWidth;

    /// <summary>
    /// Two GridLength strings applied to rows 0 and 2 (vertical) or columns 0 and 2 (horizontal), e.g. {"2*", "*"}. Fewer than
    /// two entries throws IndexOutOfRangeException.
    /// </summary>
    public static readonly DependencyProperty PanelsSizeProperty =
      DependencyProperty.Register("PanelsSize", typeof(string[]), typeof(SplitContainer), new PropertyMetadata(PanelsSizePropertyChanged));

    public static readonly DependencyProperty Panel1Property =
      DependencyProperty.Register("Panel1", typeof(FrameworkElement), typeof(SplitContainer), new PropertyMetadata(Panel1Changed));

    public static readonly DependencyProperty Panel2Property =
      DependencyProperty.Register("Panel2", typeof(FrameworkElement), typeof(SplitContainer), new PropertyMetadata(Panel2Changed));

    public static readonly DependencyProperty OrientationProperty =
      DependencyProperty.Register("Orientation", typeof(SplitContainerOrientation), typeof(SplitContainer), new PropertyMetadata(LayoutChanged));

    public SplitContainer()
    {
      InitializeComponent();

      _splitter = new GridSplitter();
      _splitter.Background = SystemColors.ControlDarkBrush;

    }

    public string[] PanelsSize
    {
      get { return (string[])GetValue(PanelsSizeProperty); }
      set { SetValue(PanelsSizeProperty, value); }
    }

    public FrameworkElement Panel1
    {
      get { return (FrameworkElement)GetValue(Panel1Property); }
      set { SetValue(Panel1Property, value); }
    }

    public FrameworkElement Panel2
    {
      get { return (FrameworkElement)GetValue(Panel2Property); }
      set { SetValue(Panel2Property, value); }
    }

    public SplitContainerOrientation Orientation
    {
      get { return (SplitContainerOrientation)GetValue(OrientationProperty); }
      set { SetValue(OrientationProperty, value); }
    }

    bool IsVertical { get { return Orientation == SplitContainerOrientation.Vertical; } }

    static void PanelsSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      SplitContainer container = d as SplitContainer;

      if (!container._sizeChangedWithSplitter)
        SetInitialPanelsSize(container);
    }

    static void SetInitialPanelsSize(SplitContainer container)
    {
      // A null PanelsSize leaves the grid untouched. The strings go through GridLengthConverter,
      // so {"2*","*"} gives star sizes 2 and 1 and the first panel gets twice the space; "Auto" or
      // a pixel number such as "120" also parse. SizeCells resets row or column 2, so a later
      // panel or orientation change replaces the second size.
      if (container.PanelsSize != null)
      {
        var cnv = new GridLengthConverter();
        if (container.IsVertical)
        {
          container._grid.RowDefinitions[0].Height = (GridLength)cnv.ConvertFromString(container.PanelsSize[0]);
          container._grid.RowDefinitions[2].Height = (GridLength)cnv.ConvertFromString(container.PanelsSize[1]);
        }
        else
        {
          container._grid.ColumnDefinitions[0].Width = (GridLength)cnv.ConvertFromString(container.PanelsSize[0]);
          container._grid.ColumnDefinitions[2].Width = (GridLength)cnv.ConvertFromString(container.PanelsSize[1]);
        }
      }
    }

    #region Panel 1
    /// <summary>
    /// Moves the SizeChanged subscription from the old panel to the new one, so only the current
    /// Panel1 reports resizes, then rebuilds the layout.
    /// </summary>
    static void Panel1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      FrameworkElement oldPanel = e.OldValue as FrameworkElement;
      FrameworkElement newPanel = e.NewValue as FrameworkElement;
      if (oldPanel != null)
        oldPanel.SizeChanged -= (d as SplitContainer).Panel1_SizeChanged;

      if (newPanel != null)
        newPanel.SizeChanged += (d as SplitContainer).Panel1_SizeChanged;

      (d as SplitContainer).SetOrientedLayout();
    }

    void Panel1_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Runs whenever Panel1 changes size, for instance while the splitter is dragged. It
      // snapshots the row 0 and row 2 heights, or the column 0 and 2 widths, as GridLength strings
      // that PanelsSize can parse again.
      _sizeChangedWithSplitter = true;
      PanelsSize = new string[]
      {
        IsVertical ? _grid.RowDefinitions[0].Height.ToString() : _grid.ColumnDefinitions[0].Width.ToString(),
        IsVertical ? _grid.RowDefinitions[2].Height.ToString() : _grid.ColumnDefinitions[2].Width.ToString()
      };
      _sizeChangedWithSplitter = false; ;
    }
    #endregion
    #region Panel 2
    /// <summary>
    /// Subscribes to Initialized of the new panel so its minimum sizes are captured then, and
    /// unsubscribes the old panel.
    /// </summary>
    static void Panel2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      SplitContainer container = d as SplitContainer;
      if (e.OldValue != null)
        (e.OldValue as FrameworkElement).Initialized -= container.Panel2_Initialized;

      if (e.NewValue != null)
        (e.NewValue as FrameworkElement).Initialized += container.Panel2_Initialized;

      container.SetOrientedLayout();
    }

    void Panel2_Initialized(object sender, System.EventArgs e)
    {
      // Stores the panel's MinHeight and MinWidth, then SizeCells overwrites the one across the
      // split with 0 for the current orientation.
      _panel2MinHeight = Panel2.MinHeight;
      _panel2MinWidth = Panel2.MinWidth;
      SizeCells();
    }
    #endregion

    static void LayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as SplitContainer).SetOrientedLayout();
    }

    void SetOrientedLayout()
    {
      // Clearing first keeps the panels and the shared splitter from being added twice, since an
      // element that already has a visual parent cannot be added again. Panel1 keeps whatever
      // Grid.Row and Grid.Column it carries, which default to cell 0,0 in both orientations.
      _grid.Children.Clear();
      SizeCells();

      if (Panel1 != null)
        AddPanel1();

      if (Panel2 != null)
        AddPanel2();

      AddSplitter();
    }

    void SizeCells()
    {
      if (Panel2 != null)
      {
        // Vertical keeps only MinHeight and horizontal keeps only MinWidth. For example, a
        // MinHeight of 50 survives in vertical mode but is 0 in horizontal mode.
        Panel2.MinHeight = IsVertical ? _panel2MinHeight : 0;
        Panel2.MinWidth = IsVertical ? 0 : _panel2MinWidth;
      }

      // In vertical mode, row 2 gets 1* and column 2 gets 0*, so Panel2 sits below Panel1 and the
      // third column collapses; horizontal mode is the reverse.
      _grid.RowDefinitions[2].Height = IsVertical ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Star);
      _grid.ColumnDefinitions[2].Width = IsVertical ? new GridLength(0, GridUnitType.Star) : new GridLength(1, GridUnitType.Star);
    }

    void AddPanel1()
    {
      Panel1.VerticalAlignment = VerticalAlignment.Stretch;
      Panel1.HorizontalAlignment = HorizontalAlignment.Stretch;

      _grid.Children.Add(Panel1);
    }

    void AddPanel2()
    {
      Panel2.VerticalAlignment = VerticalAlignment.Stretch;
      Panel2.HorizontalAlignment = HorizontalAlignment.Stretch;

      Grid.SetRow(Panel2, IsVertical ? 2 : 0);
      Grid.SetColumn(Panel2, IsVertical ? 0 : 2);

      _grid.Children.Add(Panel2);
    }

    void AddSplitter()
    {
      // The splitter is 3 pixels thick across the split and auto-sized (NaN) along it.
      if (IsVertical)
      {
        _splitter.Height = 3;
        _splitter.Width = double.NaN;
      }
      else
      {
        _splitter.Width = 3;
        _splitter.Height = double.NaN;
      }

      _splitter.VerticalAlignment = IsVertical ? VerticalAlignment.Center : VerticalAlignment.Stretch;
      _splitter.HorizontalAlignment = IsVertical ? HorizontalAlignment.Stretch : HorizontalAlignment.Center;
      _splitter.Margin = IsVertical ? new Thickness(0, 5, 0, 5) : new Thickness(5, 0, 5, 0);

      // When vertical, the splitter sits in row 1 spanning 3 columns; when horizontal, it sits in
      // column 1 spanning 3 rows. Either way it has 5-pixel margins on both sides of its thin
      // dimension.
      Grid.SetRow(_splitter, IsVertical ? 1 : 0);
      Grid.SetColumn(_splitter, IsVertical ? 0 : 1);
      Grid.SetRowSpan(_splitter, IsVertical ? 1 : 3);
      Grid.SetColumnSpan(_splitter, IsVertical ? 3 : 1);

      _grid.Children.Add(_splitter);
    }
  }
}
