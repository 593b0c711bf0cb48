/*
 * A WPF dialog that lets the user pick a delimited text file, reads it into items through
 * DelimitedNumericTableReader using the options held in its dependency properties, lists those
 * items and shows a preview table capped at 10000 rows. Update starts the read asynchronously, and
 * its continuation runs on the UI thread to fill the list. It then starts a background task that
 * rebuilds mPreviewDataTable under mSyncRoot, followed by a second UI continuation that binds the
 * table to the grid and shows a success or error icon. The dialog enumerates its listed items;
 * header clicks toggle those items, and OnClose uses them to set DialogResult.
 */
using ObdaFen.Common.IO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ObdaFen.Common.Dialogs
{
    public partial class ImportDelimitedNumericTableDialog : Window, IEnumerable<DelimitedNumericTableItem>
    {
        #region Constructors...

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ImportDelimitedNumericTableDialog()
        {
            InitializeComponent();

            // An empty table exists from the start, so the first preview build can dispose the
            // current table without a null check.
            mPreviewDataTable = new DataTable();

            // Lock shared by the worker that rebuilds the preview table and the UI continuation
            // that binds it, so the grid is never bound to a table that is half built.
            mSyncRoot = new object();
        }

        #endregion

        #region Fields...

        /// <summary>
        /// Replaced on every Update and null until the first one, so OnCancelImportOperation can
        /// cancel only the most recent read.
        /// </summary>
        private CancellationTokenSource mCancelTokenSource;

        /// <summary>
        /// Replaced on a worker thread on each preview; code that reads or swaps it holds
        /// mSyncRoot.
        /// </summary>
        private DataTable mPreviewDataTable;

        private object mSyncRoot;

        #endregion

        #region Dependency Properties...

        /// <summary>
        /// Define the FileName property
        /// </summary>
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string),
            typeof(ImportDelimitedNumericTableDialog), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Define the HasHeaders property
        /// </summary>
        public static readonly DependencyProperty HasHeadersProperty = DependencyProperty.Register("HasHeaders", typeof(bool),
            typeof(ImportDelimitedNumericTableDialog), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Define the Format property
        /// </summary>
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(DelimitedNumericTableFormat),
            typeof(ImportDelimitedNumericTableDialog), new FrameworkPropertyMetadata(DelimitedNumericTableFormat.XYXY, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Define the ColumnOffset property
        /// </summary>
        public static readonly DependencyProperty ColumnOffsetProperty = DependencyProperty.Register("ColumnOffset", typeof(int),
            typeof(ImportDelimitedNumericTableDialog), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Define the RowOffset property
        /// </summary>
        public static readonly DependencyProperty RowOffsetProperty = DependencyProperty.Register("RowOffset", typeof(int),
            typeof(ImportDelimitedNumericTableDialog), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Define the XGain property
        /// </summary>
        public static readonly DependencyProperty XGainProperty = DependencyProperty.Register("XGain", typeof(double),
            typeof(ImportDelimitedNumericTableDialog), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Define the XOffset property
        /// </summary>
        public static readonly DependencyProperty XOffsetProperty = DependencyProperty.Register("XOffset", typeof(double),
            typeof(ImportDelimitedNumericTableDialog), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        #endregion

        #region Properties...

        /// <summary>
        /// Written by OnLoadFile and handed to the reader by Update; changing it alone loads
        /// nothing.
        /// </summary>
        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public bool HasHeaders
        {
            get { return (bool)GetValue(HasHeadersProperty); }
            set { SetValue(HasHeadersProperty, value); }
        }

        /// <summary>
        /// Defaults to XYXY and also chooses the preview layout: XYY shares one X column, XYXY
        /// pairs an X and a Y per item, and any other value shows only Y columns.
        /// </summary>
        public DelimitedNumericTableFormat Format
        {
            get { return (DelimitedNumericTableFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        /// <summary>
        /// RowOffset and ColumnOffset are passed to the reader unchanged; the dialog itself applies
        /// neither.
        /// </summary>
        public int RowOffset
        {
            get { return (int)GetValue(RowOffsetProperty); }
            set { SetValue(RowOffsetProperty, value); }
        }

        public int ColumnOffset
        {
            get { return (int)GetValue(ColumnOffsetProperty); }
            set { SetValue(ColumnOffsetProperty, value); }
        }

        /// <summary>
        /// XGain (default 1.0) and XOffset (default 0.0) are passed to the reader as they are; the
        /// preview shows whatever X values the reader returns.
        /// </summary>
        public double XGain
        {
            get { return (double)GetValue(XGainProperty); }
            set { SetValue(XGainProperty, value); }
        }

        public double XOffset
        {
            get { return (double)GetValue(XOffsetProperty); }
            set { SetValue(XOffsetProperty, value); }
        }

        #endregion

        #region Methods...

        /// <summary>
        /// Only stores the chosen path in FileName; no reading happens until Update runs.
        /// </summary>
        private void OnLoadFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Multiselect = false,
                Filter = "Comma Separated Values (*.csv)|*.csv|Tab-Delimited Text (*.txt)|*.txt|All Files (*.*)|*.*",
                FilterIndex = 0,
                Title = "Open File"
            };

            //Show the dialog and process the result
            if (dlg.ShowDialog(this) == true)
            {
                //Load the path to file name
                FileName = dlg.FileName;
            }
        }

        private void OnUpdate(object sender, RoutedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Starts a read with the current options and chains the list fill, the preview build and
        /// the status display. It returns before any of them finish.
        /// </summary>
        private void Update()
        {
            // Exceptions raised while constructing the reader or starting the read reach the catch
            // below; faults of the returned task are reported by the continuations instead.
            try
            {
                ProgressGrid.Visibility = Visibility.Visible;

                // Clearing first means a failed or empty read never leaves items from an earlier
                // file listed.
                ImportedItemsListView.Items.Clear();

                // Column suffix counter, captured by the preview worker below; it starts at 0 on
                // each Update, so columns are named Y0, Y1 and so on.
                int ctr = 0;

                var reader = new DelimitedNumericTableReader(FileName)
                {
                    Format = Format,
                    HasHeaders = HasHeaders,
                    ColumnOffset = ColumnOffset,
                    RowOffset = RowOffset,
                    XGain = XGain,
                    XOffset = XOffset
                };

                //Create a new cancellation token source
                mCancelTokenSource = new CancellationTokenSource();

                // Because the options are None, this continuation runs on the UI thread whether
                // the read succeeded, faulted or was cancelled. Any items the reader holds are
                // listed in each of these cases.
                reader.Update(mCancelTokenSource.Token).ContinueWith(task =>
                {
                    //Add the items to the list box on the UI thread
                    if (reader.Count > 0)
                    {
                        foreach (var item in reader)
                            ImportedItemsListView.Items.Add(item);
                    }

                    // The grid is dimmed and unbound before the worker replaces the table it
                    // shows.
                    ProgressGrid.Visibility = Visibility.Collapsed;

                    PreviewDataGrid.Opacity = 0.75;
                    PreviewDataGrid.ItemsSource = null;

                    // Format is a dependency property and cannot be read from the worker thread,
                    // so its value is copied here on the UI thread.
                    var dataGridFormat = Format;

                    // A preview is built only when something was listed; otherwise the else branch
                    // reports status directly.
                    if (ImportedItemsListView.Items.Count > 0)
                    {
                        //Create preview table
                        Task.Factory.StartNew(x =>
                        {
                            // x is the List copied from the list view on the UI thread, so the
                            // worker never touches the control.
                            var items = (IEnumerable<DelimitedNumericTableItem>)x;

                            lock (mSyncRoot)
                            {
                                // The old table is disposed and replaced inside the lock, so the
                                // binding step cannot see the swap halfway through.
                                mPreviewDataTable.Dispose();

                                mPreviewDataTable = new DataTable();
                                // The index column is always first, so every data column below
                                // sits one slot further right.
                                mPreviewDataTable.Columns.Add(new DataColumn("IndexColumn", typeof(int)) { Caption = "Index" });

                                //Add columns
                                switch (dataGridFormat)
                                {
                                    // One shared X column, captioned from the first item, plus one
                                    // Y column per item: 3 items give Index, X, Y0, Y1, Y2.
                                    case DelimitedNumericTableFormat.XYY:

                                        mPreviewDataTable.Columns.Add(new DataColumn("X", typeof(double)) { Caption = items.First().XTitle });

                                        foreach (var item in items)
                                        {
                                            mPreviewDataTable.Columns.Add(new DataColumn("Y" + ctr, typeof(double)) { Caption = item.YTitle });
                                            ++ctr;
                                        }
                                        break;

                                    // Each item contributes its own X and Y columns: 2 items give
                                    // Index, X0, Y0, X1, Y1.
                                    case DelimitedNumericTableFormat.XYXY:

                                        foreach (var item in items)
                                        {
                                            mPreviewDataTable.Columns.Add(new DataColumn("X" + ctr, typeof(double)) { Caption = item.XTitle });
                                            mPreviewDataTable.Columns.Add(new DataColumn("Y" + ctr, typeof(double)) { Caption = item.YTitle });
                                            ++ctr;
                                        }
                                        break;

                                    // Only Y columns: 3 items give Index, Y0, Y1, Y2.
                                    default:

                                        foreach (var item in items)
                                        {
                                            mPreviewDataTable.Columns.Add(new DataColumn("Y" + ctr, typeof(double)) { Caption = item.YTitle });
                                            ++ctr;
                                        }
                                        break;
                                }

                                //Add data
                                mPreviewDataTable.BeginLoadData();

                                // The list is non-empty at this point, so Max has a value.
                                var max = items.Max(arg => arg.Count);

                                // max is the longest item's point count, and count caps it. Items
                                // with 250 and 40000 points give 10000 preview rows.
                                var count = Math.Min(10000, max);

                                switch (dataGridFormat)
                                {
                                    case DelimitedNumericTableFormat.XYY:
                                        // Index, the shared X, then one Y per item, so 3 items
                                        // need 5 slots; the array is refilled for every row.
                                        var row0 = new object[items.Count() + 2];

                                        for (var i = 0; i < count; ++i)
                                        {
                                            row0[0] = i;
                                            // X values come from the first item alone; the other
                                            // items contribute only their Y values.
                                            row0[1] = items.First().Data[i].Key;

                                            for (var j = 0; j < items.Count(); ++j)
                                            {
                                                var item = items.ElementAt(j);

                                                // Items shorter than row i leave a null cell, so
                                                // each row keeps the full width.
                                                if (item.Count > i)
                                                    row0[j + 2] = item.Data[i].Value;

                                                else
                                                    row0[j + 2] = null;
                                            }

                                            mPreviewDataTable.LoadDataRow(row0, false);
                                        }
                                        break;

                                    case DelimitedNumericTableFormat.XYXY:
                                        // Index plus two slots per item: 2 items need 5 slots,
                                        // with item j in slots j*2+1 and j*2+2.
                                        var row1 = new object[items.Count() * 2 + 1];

                                        for (var i = 0; i < count; ++i)
                                        {
                                            row1[0] = i;

                                            for (var j = 0; j < items.Count(); ++j)
                                            {
                                                var item = items.ElementAt(j);

                                                if (item.Count > i)
                                                {
                                                    // For j = 1, X goes to slot 3 and Y to slot 4,
                                                    // matching the X1 and Y1 columns added above.
                                                    row1[j * 2 + 1] = item.Data[i].Key;
                                                    row1[j * 2 + 2] = item.Data[i].Value;
                                                }

                                                else
                                                {
                                                    row1[j * 2 + 1] = null;
                                                    row1[j * 2 + 2] = null;
                                                }
                                            }

                                            mPreviewDataTable.LoadDataRow(row1, false);
                                        }
                                        break;

                                    default:
                                        // Index plus one Y per item, so item j goes to slot j+1.
                                        var row2 = new object[items.Count() + 1];

                                        for (var i = 0; i < count; ++i)
                                        {
                                            row2[0] = i;

                                            for (var j = 0; j < items.Count(); ++j)
                                            {
                                                var item = items.ElementAt(j);

                                                if (item.Count > i)
                                                    row2[j + 1] = item.Data[i].Value;

                                                else
                                                    row2[j + 1] = null;
                                            }

                                            mPreviewDataTable.LoadDataRow(row2, false);
                                        }
                                        break;
                                }

                                // Ends the bulk load started by BeginLoadData before the lock is
                                // released.
                                mPreviewDataTable.EndLoadData();
                            }

                        }, ImportedItemsListView.Items.OfType<DelimitedNumericTableItem>().ToList(), CancellationToken.None, TaskCreationOptions.PreferFairness, TaskScheduler.Default).
                        ContinueWith(tsk =>
                        {
                            //Hide the icons...
                            ErrorImage.Visibility = Visibility.Collapsed;
                            // This continuation also runs on the UI thread, after the preview
                            // worker finishes whether it succeeded or faulted.
                            SuccessImage.Visibility = Visibility.Collapsed;

                            // Faults from building the preview table are reported here, and
                            // otherwise faults from the read.
                            var fault = tsk.Exception ?? task.Exception;
                            // The tooltip lists the message of each exception down the
                            // InnerException chain, one per line and each prefixed "==>".
                            if (fault != null)
                            {
                                ErrorImage.Visibility = Visibility.Visible;

                                var builder = new StringBuilder();

                                for (Exception e = fault; e != null; e = e.InnerException)
                                {
                                    builder.AppendFormat("==> {0}", e.Message);
                                    builder.AppendLine();
                                }

                                ErrorImage.ToolTip = builder.ToString();
                            }

                            else if (ImportedItemsListView.HasItems == true)
                                SuccessImage.Visibility = Visibility.Visible;

                            // The table is bound under the lock, so a worker started by a later
                            // Update cannot swap the table during binding.
                            PreviewDataGrid.Opacity = 1.0;
                            lock (mSyncRoot)
                            {
                                PreviewDataGrid.ItemsSource = mPreviewDataTable.DefaultView;

                                // Grid column i takes the caption of table column i, so headers
                                // show the item titles instead of names such as Y0.
                                for (var i = 0; i < PreviewDataGrid.Columns.Count; ++i)
                                    PreviewDataGrid.Columns[i].Header = mPreviewDataTable.Columns[i].Caption;

                                PreviewDataGrid.Items.Refresh();
                            }

                        }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                    }

                    else
                    {
                        //Hide the icons...
                        ErrorImage.Visibility = Visibility.Collapsed;
                        SuccessImage.Visibility = Visibility.Collapsed;

                        // With nothing listed, the read's own fault is the only thing left to
                        // report.
                        if (task.IsFaulted == true)
                        {
                            ErrorImage.Visibility = Visibility.Visible;

                            var builder = new StringBuilder();

                            for (Exception e = task.Exception; e != null; e = e.InnerException)
                            {
                                builder.AppendFormat("==> {0}", e.Message);
                                builder.AppendLine();
                            }

                            // The chain walk above is empty when Exception is null, so the tooltip
                            // is then cleared.
                            ErrorImage.ToolTip = task.Exception != null ? builder.ToString() : null;
                        }

                        else if (ImportedItemsListView.HasItems == true)
                            SuccessImage.Visibility = Visibility.Visible;

                        PreviewDataGrid.Opacity = 1.0;
                    }


                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());

            }

            catch (Exception ex)
            {
                // Covers only synchronous failures, shown in a modal message box; the progress
                // overlay is hidden again so the dialog stays usable.
                ProgressGrid.Visibility = Visibility.Collapsed;

                ImportedItemsListView.Items.Clear();

                MessageBox.Show(ex.Message, "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }


        }

        /// <summary>
        /// Only signals the token of the latest read; that read's continuation still runs and
        /// reports whatever result the task ends with.
        /// </summary>
        private void OnCancelImportOperation(object sender, RoutedEventArgs e)
        {
            if (mCancelTokenSource != null)
                mCancelTokenSource.Cancel();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // True only if at least one listed item is enabled. When the window was shown with
            // ShowDialog, setting DialogResult also closes it.
            DialogResult = ImportedItemsListView.Items.OfType<DelimitedNumericTableItem>().Any(x => x.IsEnabled == true);
        }

        private void OnGridViewColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            //Get the column header from the original source of the routed event...
            var header = e.OriginalSource as GridViewColumnHeader;

            // Only the header whose content is "Import" toggles items; clicks on other headers do
            // nothing here.
            if (header != null && header.HasContent == true && string.Equals(header.Content.ToString(), "Import"))
            {
                //Determine whether or not to enable or disable all the items... (invert values)
                var enabled = this.Any(x => x.IsEnabled == false);

                //Enable/Disable all the items...
                foreach (var item in this)
                    item.IsEnabled = enabled;
            }
        }

        #endregion

        #region IEnumerable<DelimitedNumericTableItem> Members

        /// <summary>
        /// Enumerates the list view's current contents on each call, skipping any entries that are
        /// not DelimitedNumericTableItem.
        /// </summary>
        public IEnumerator<DelimitedNumericTableItem> GetEnumerator() { return ImportedItemsListView.Items.OfType<DelimitedNumericTableItem>().GetEnumerator(); }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        #endregion
    }
}
