/*
 * A Windows Forms list box that mirrors an ObservableCollection of Plot into its own item list and
 * paints each row itself. Assigning Items rewires the CollectionChanged handler and the per-plot
 * PropertyChanged handlers, then copies the plots into the base list. Later collection events
 * become matching inserts, removals or replacements, and any plot property change repaints the
 * whole control. Each row shows a state icon or a color square, followed by the plot's label.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.Tool.Trending.DataLogging;

namespace Obtanix.ToolKit.Tool.Trending
{
    [Serializable()]
    class PlotListBox : ListBox, ISerializable
    {
        /// <summary>
        /// Not watched until Items is assigned, because the constructor attaches no
        /// CollectionChanged handler, so changes to this initial collection do not reach the list.
        /// </summary>
        ObservableCollection<Plot> _plotCollection = new ObservableCollection<Plot>();

        public PlotListBox() : base()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            SelectionMode = SelectionMode.One;
        }

        #region ISerializable Members

        /// <summary>
        /// Writes nothing, and the deserializing constructor reads nothing, so only the defaults
        /// from the main constructor survive serialization.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        private PlotListBox(SerializationInfo info, StreamingContext context)
            : this()
        {
        }
        #endregion

        #region Form event overrides

        /// <summary>
        /// Detaches only the collection handler; the collection itself is neither cleared nor
        /// disposed by the control.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (!IsDisposed && disposing)
            {
                _plotCollection.CollectionChanged -= _plotCollection_ListChanged;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Property overrides

        /// <summary>
        /// These overrides exist to carry DefaultValue attributes that match the constructor
        /// settings, so the designer treats those settings as defaults.
        /// </summary>
        [DefaultValue(DrawMode.OwnerDrawFixed)]
        public override DrawMode DrawMode
        {
            get
            {
                return base.DrawMode;
            }
            set
            {
                base.DrawMode = value;
            }
        }

        [DefaultValue(SelectionMode.One)]
        public override SelectionMode SelectionMode
        {
            get
            {
                return base.SelectionMode;
            }
            set
            {
                base.SelectionMode = value;
            }
        }

        #endregion

        #region Public properties

        public ObservableCollection<Plot> Items
        {
            get
            {
                return _plotCollection;
            }
            // Order matters: handlers come off the old collection and its plots before the swap,
            // and the base list is rebuilt before the new CollectionChanged handler is attached.
            set
            {
                _plotCollection.CollectionChanged -= _plotCollection_ListChanged;

                foreach (Plot plot in _plotCollection)
                {
                    plot.PropertyChanged -= plot_PropertyChanged;
                }

                _plotCollection = value;

                ResetBaseList();

                _plotCollection.CollectionChanged += _plotCollection_ListChanged;

                foreach (Plot plot in _plotCollection)
                {
                    plot.PropertyChanged += plot_PropertyChanged;
                }
              
            }
        }

        /// <summary>
        /// Hides the base property to return a Plot, or null when nothing is selected or the
        /// selected item is not a Plot.
        /// </summary>
        public new Plot SelectedItem
        {
            get
            {
                return base.SelectedItem as Plot;
            }
            set
            {
                base.SelectedItem = value;
            }
        }

        #endregion

        #region Reegion Overrides

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);

            // Selects the first row when the control gains focus with items but no selection.
            if (SelectedIndex < 0 && base.Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // IndexFromPoint returns ListBox.NoMatches (-1) over empty space, so a right click
                // there clears the selection.
                SelectedIndex = IndexFromPoint(new Point(e.X, e.Y));
            }

            base.OnMouseDown(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);

            // The index is checked against the observable collection, which is expected to match
            // the base list; drawing can be requested with index -1 when the list is empty.
            if (e.Index < 0 || e.Index >= Items.Count)
                return;

            e.DrawBackground();
            e.DrawFocusRectangle();

            // A square inset by 1 pixel, with a side of the row height minus 3. For a 13-pixel row
            // it is 10 by 10 at (X+1, Y+1), and the label starts 3 pixels to its right.
            var indicatorRect = new Rectangle(e.Bounds.X + 1,
                                              e.Bounds.Y + 1,
                                              e.Bounds.Height - 3,
                                              e.Bounds.Height - 3);

            var plot = Items[e.Index];

            // Error and NotAuthorized show an icon; every other state shows the plot color with a
            // black outline.
            switch (plot.State)
            {
               case ParameterValueLog.ParameterValueLogState.Error:
                  e.Graphics.DrawImage(Resources.Error, indicatorRect);
                  break;
               case ParameterValueLog.ParameterValueLogState.NotAuthorized:
                  e.Graphics.DrawImage(Resources.Lock, indicatorRect);
                  break;
               default:
                  e.Graphics.FillRectangle(new SolidBrush(plot.Color.DrawingColor), indicatorRect);
                  e.Graphics.DrawRectangle(new Pen(Color.Black), indicatorRect);
                  break;
            }

            // Disabled plots are grayed whether or not they are selected; otherwise selected rows
            // use the highlight text color.
            Brush brush;
            if (plot.State == ParameterValueLog.ParameterValueLogState.Disabled)
            {
                brush = SystemBrushes.GrayText;
            }
            else
            {
               brush = ((e.State & DrawItemState.Selected) == 0) ? SystemBrushes.WindowText :
                                                                   SystemBrushes.HighlightText;
            }

            e.Graphics.DrawString(plot.Label.ToString(),
                                  e.Font,
                                  brush,
                                  indicatorRect.Right + 3,
                                  e.Bounds.Y);

        }

        #endregion

        #region Private methods

        /// <summary>
        /// Rebuilds the base list from scratch and leaves plot PropertyChanged subscriptions as
        /// they are.
        /// </summary>
        private void ResetBaseList()
        {
            base.Items.Clear();

            foreach (Plot plot in _plotCollection)
            {
                base.Items.Add(plot);
            }
        }

        #endregion

        #region Private event handlers

        private void plot_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Invalidate();
        }

        private void _plotCollection_ListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // ObservableCollection reports one item per Add, so only NewItems[0] is used.
                    // It is inserted at the same index, watched, and selected.
                    base.Items.Insert(e.NewStartingIndex, e.NewItems[0] as Plot);
                    (e.NewItems[0] as Plot).PropertyChanged += plot_PropertyChanged;
                    SelectedItem = e.NewItems[0] as Plot;
                    break;

                case NotifyCollectionChangedAction.Remove:

                    // The new selection is chosen while the removed plot is still in the list, so
                    // indices follow the old order. Removing A from A, B, C selects index 1 (B),
                    // which then becomes index 0. Removing B at index 1 selects A at 0. Removing
                    // the only item sets -1 and clears the selection.
                    if ((e.OldItems[0] as Plot) == SelectedItem)
                    {
                        int itemIndex = base.Items.IndexOf(e.OldItems[0] as Plot);

                        if (itemIndex == 0 && base.Items.Count > 1)
                        {
                            SelectedIndex = 1;
                        }
                        else
                        {
                            SelectedIndex = itemIndex - 1;
                        }
                    }

                    var removedPlot = e.OldItems[0] as Plot;
                    if (removedPlot != null)
                    {
                        removedPlot.PropertyChanged -= plot_PropertyChanged;
                    }

                    base.Items.Remove(e.OldItems[0] as Plot);

                    break;

                case NotifyCollectionChangedAction.Replace:
                    var replacedPlot = e.OldItems[0] as Plot;
                    if (replacedPlot != null)
                    {
                        replacedPlot.PropertyChanged -= plot_PropertyChanged;
                    }

                    var newPlot = e.NewItems[0] as Plot;
                    if (newPlot != null)
                    {
                        newPlot.PropertyChanged += plot_PropertyChanged;
                    }

                    // The replacement goes into the same slot of the base list.
                    base.Items[e.NewStartingIndex] = newPlot;
                    break;

                // Reset and Move both rebuild the base list from the collection in its current
                // order.
                case NotifyCollectionChangedAction.Reset:
                    ResetBaseList();
                    break;

                case NotifyCollectionChangedAction.Move:
                    ResetBaseList();
                    break;
            }
        }

       

        #endregion
    }
}
