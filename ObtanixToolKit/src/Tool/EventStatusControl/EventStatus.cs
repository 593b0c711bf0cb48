using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Extension;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.ListView;
using System.Collections.ObjectModel;
using Obtanix.ToolKit.Tool.ListView.Converter;
using System.Collections.Specialized;
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
    /// <summary>
    /// Component to provide display of Event status parameter.
    /// </summary>
    /// <remarks>
    /// <para>Event attributes are presented in columns. Each event displays as a separate row in the control.
    /// </para>
    /// 
    /// <para>A column can be hidden by setting its <see cref="ViewColumn.Visible"/> property false.</para>    
    /// 
    /// <para>The user can change the order the columns are displayed by dragging column headers around. The <c>Columns</c>
    /// list is modified accordingly.
    /// </para>
    /// </remarks>
    [Designer(typeof(EventStatusDesigner))]
    [TypeConverter(typeof(EventStatusConverter))]
    public class EventStatus : UserControl, IParameterDocumentUser, IParameterDocumentUserRegistryUser,
        IDeviceAssociate, IServiceProvider, ICompatibleTypesFilterProvider
    {
        #region Data Members

        private Obtanix.Sid.ApplicationIdentifier _applicationIdentifier;
        private string _applicationDescription;
        private ObservableCollection<Obtanix.ToolKit.Tool.ListView.ViewColumn> _columns;
        private ViewColumnListView _listView;
        private Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> _commands;
        private ViewColumn[] _columnsArray;
        private EventStatusDescriptor _descriptor;
        private Button _exportButton;
        private readonly Label _iconLabel;
        private IEventStatusParameter _parameter;
        private ToolTip _toolTip;
        private System.Windows.Forms.SaveFileDialog _exportFileDialog;
        private System.Windows.Forms.FlowLayoutPanel _commandButtonFlowLayoutPanel;
        private IContainer _components;
        #endregion

        public event EventHandler DescriptorChanged;
        public event EventHandler ColumnsChanged;
        public event EventHandler ParameterNameChanged;
        public event EventHandler DeviceNameChanged;
        public event Action<ViewColumn> ColumnChanged;

        public EventStatus()
        {
            // Create the status icon label
            _iconLabel = new Label();
            SuspendLayout();

            // Label image, position and size
            _iconLabel.ImageList = ComponentImageList.Singleton;
            _iconLabel.Location = new Point(SystemInformation.Border3DSize.Width + 10, 30);
            _iconLabel.Size = new Size(16, 16);
            _iconLabel.Visible = false;
            _iconLabel.ImageIndex = -1;
            Controls.Add(_iconLabel);
            _toolTip = new ToolTip();
            _toolTip.ShowAlways = true;
            ResumeLayout(false);

            // Call the designer set-up code
            InitializeComponent();
            _listView.SmallImageList = ComponentImageList.Singleton;

        }
        #region Dispose

        /// <summary>Clean up any resources being used.</summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed & disposing)
            {
                if (_components != null)
                    _components.Dispose();
                if (_columns != null)
                {
                    _columns.CollectionChanged -= _columns_ListChanged;
                }
            }
            base.Dispose(disposing);
        }

        #endregion
        #region Component Wiring
        private void InitializeComponent()
        {
            _exportFileDialog = new System.Windows.Forms.SaveFileDialog();
            _exportButton = new System.Windows.Forms.Button();
            _listView = new ViewColumnListView();
            _commandButtonFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            SuspendLayout();
            // 
            // _exportFileDialog
            // 
            _exportFileDialog.DefaultExt = "htm";
            _exportFileDialog.Filter = "Web Page (*.htm)|*.htm";
            _exportFileDialog.Title = "Export Settings";
            // 
            // _exportButton
            // 
            _exportButton.Anchor = AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            _exportButton.Location = new System.Drawing.Point(440, 272);
            _exportButton.Name = "_exportButton";
            _exportButton.Size = new System.Drawing.Size(75, 23);
            _exportButton.TabIndex = 3;
            _exportButton.Text = "Export...";
            _exportButton.Click += new System.EventHandler(_exportButton_Click);
            // 
            // _listView
            // 
            _listView.AllowColumnReorder = true;
            _listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _listView.FullRowSelect = true;
            _listView.HideSelection = false;
            _listView.Location = new System.Drawing.Point(0, 0);
            _listView.MultiSelect = false;
            _listView.Name = "_listView";
            _listView.Size = new System.Drawing.Size(528, 264);
            _listView.TabIndex = 0;
            _listView.UseCompatibleStateImageBehavior = false;
            _listView.View = System.Windows.Forms.View.Details;
            _listView.ColumnReordered += new System.Windows.Forms.ColumnReorderedEventHandler(_listView_ColumnReordered);
            _listView.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(_listView_ColumnWidthChanged);
            _listView.SelectedIndexChanged += new System.EventHandler(_listView_SelectedIndexChanged);
            // 
            // _commandButtonFlowLayoutPanel
            // 
            _commandButtonFlowLayoutPanel.Anchor = AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _commandButtonFlowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            _commandButtonFlowLayoutPanel.Location = new System.Drawing.Point(12, 268);
            _commandButtonFlowLayoutPanel.Name = "_commandButtonFlowLayoutPanel";
            _commandButtonFlowLayoutPanel.Size = new System.Drawing.Size(422, 31);
            _commandButtonFlowLayoutPanel.TabIndex = 4;
            _commandButtonFlowLayoutPanel.WrapContents = false;
            // 
            // EventStatus
            // 
            Controls.Add(_commandButtonFlowLayoutPanel);
            Controls.Add(_exportButton);
            Controls.Add(_listView);
            Name = "EventStatus";
            Size = new System.Drawing.Size(528, 304);
            ResumeLayout(false);
        }
        #endregion
        #region Browsable (design-time) data members
        /// <summary>
        /// Gets the collection of localized text for the command buttons.
        /// </summary>
        /// <remarks>A designer may create a collection of <see cref="LocalizedString"/>s
        /// that provide language-specific text.</remarks>
        [Category("Appearance")]
 
        public LocalizedStringCollection CommandButtons
        {
            get
            {
                if (_commands == null)
                    return null;

                LocalizedStringCollection commandButtons = new LocalizedStringCollection();
                foreach (LocalizedString command in _commands.Values)
                    commandButtons.Add(command);
                return commandButtons;
            }
        }

        /// <summary>
        /// Sets or gets language-independent text to the command buttons.
        /// </summary>
        [Browsable(false)]
        public Dictionary<Obtanix.Sid.Descriptors.EventStatusDescriptor.CommandDescriptor, Obtanix.Localize.LocalizedString> Commands
        {
            set 
            {
                _commands = value;
                if (Created) 
                    ConfigureButtons();
            }
            get { return _commands; }
        }

        /// <summary>
        /// Gets or sets a value indicating the <see cref="EventStatusDescriptor"/>.
        /// </summary>
        [Browsable(false)]
        public EventStatusDescriptor Descriptor
        {
            get { return _descriptor; }
            set { _descriptor = value; }
        }
        #endregion
        #region Designer defaults (design-time properies)

        /// <summary>
        /// Gets or sets a value containing columns.
        /// </summary>
        [Browsable(false)]
        public ObservableCollection<Obtanix.ToolKit.Tool.ListView.ViewColumn> Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                if (_columns != null)
                {
                    _columns.CollectionChanged -= _columns_ListChanged;
                    foreach (ViewColumn column in _columns)
                    {
                        column.PropertyChanged -= _columns_PropertyChanged;
                    }
                }
                _columns = value;
                _columns.CollectionChanged += _columns_ListChanged;
                foreach (ViewColumn column in _columns)
                {
                    column.PropertyChanged += _columns_PropertyChanged;
                }
                _columnsArray = new ViewColumn[_columns.Count];
                _columns.CopyTo(_columnsArray, 0);
                _listView.Columns.Set(_columnsArray);
                if (_parameter != null && _listView.Enabled)
                {
                    RenderEvents(_parameter.Value);
                }
                SignalColumnsChanged();
            }
        }

        /// <summary>
        /// Gets the name of the device provider of the parameter this component gets or sets.
        /// </summary>
        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [Editor(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                _toolParameterName.DeviceName = value;
                if (DeviceNameChanged != null)
                    DeviceNameChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets the parameter name.
        /// </summary>
        [Category("Data")]
        [DisplayName("Parameter Name")]
        [Editor(typeof(FilteredParameterDescriptorEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.'). " +
            " Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                _toolParameterName.ParameterName = value;
                if (ParameterNameChanged != null)
                    ParameterNameChanged(this, new EventArgs());
            }
        }

        private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);


        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get { return CompatibleParameterDescriptorsProvider.FilterOnDataType(typeof(EventStatusDescriptor)); }
        }
        #endregion

        #region Custom notifications

        private void SignalColumnsChanged()
        {
            if (ColumnsChanged != null)
                ColumnsChanged(this, EventArgs.Empty);
        }

        private void SignalColumnChanged(ViewColumn viewColumn)
        {
            if (ColumnChanged != null)
                ColumnChanged(viewColumn);
        }

        #endregion

        #region Private methods

        private void MoveListViewColumn(int destinationIndex)
        {

            int sourceColumnNumber = _listView.Columns.IndexOf(_columns[destinationIndex]);


            int newListViewIndex = destinationIndex;

            // Hidden columns are not part of _listView.
            newListViewIndex -= GetHiddenColumnCountUpTo(destinationIndex);
            // The column being moved
            ViewColumn column = _columns[destinationIndex];

            _columns.CollectionChanged -= _columns_ListChanged;
            foreach (ViewColumn vi in _columns)
            {
                vi.PropertyChanged -= _columns_PropertyChanged;
            }
            

            _listView.Columns.Remove(column);
            _listView.Columns.Insert(newListViewIndex, column);
            _columns.CollectionChanged += _columns_ListChanged;
            foreach (ViewColumn vi in _columns)
            {
                vi.PropertyChanged += _columns_PropertyChanged;
            }
            
            foreach (ListViewItem item in _listView.Items)
            {
                // Shift the values so each column keeps its own text.
                string movedText = item.SubItems[sourceColumnNumber].Text;
                if (sourceColumnNumber < newListViewIndex)
                {
                    for (int i = sourceColumnNumber; i < newListViewIndex; i++)
                        item.SubItems[i].Text = item.SubItems[i + 1].Text;
                }
                else
                {
                    for (int i = sourceColumnNumber; i > newListViewIndex; i--)
                        item.SubItems[i].Text = item.SubItems[i - 1].Text;
                }
                item.SubItems[newListViewIndex].Text = movedText;
            }
        }

        private void InsertListViewColumn(ViewColumn column, int destinationIndex)
        {
            int newColumnNumber = destinationIndex;
            // Hidden columns are not part of listview
            newColumnNumber -= GetHiddenColumnCountUpTo(destinationIndex);

            _listView.Columns.Insert(newColumnNumber, column);
            // Add a new subitem to preserve the row/column association.
            foreach (ListViewItem item in _listView.Items)
            {
                // Preserve the item's background color across the insertion.
                Color backColor = item.BackColor;
                item.SubItems.Insert(newColumnNumber, new ListViewItem.ListViewSubItem());
                item.BackColor = backColor;

                if (_parameter != null && _listView.Enabled)
                {
                    IStructure eventData = FindEventData((int)item.Tag);
                    TextValue attribute = eventData != null ? column.ExtractValue(_parameter, eventData) : null;
                    item.SubItems[newColumnNumber].Text = attribute != null ? attribute.AsString() : string.Empty;
                }
            }
        }
        private IStructure FindEventData(int eventNumber)
        {
            foreach (IStructure eventData in _parameter.Value)
            {
                int number;
                if (int.TryParse(eventData.Value[0].ToString(), out number) && number == eventNumber)
                    return eventData;
            }
            return null;
        }

        private int GetHiddenColumnCountUpTo(int stopIndex)
        {
            int hiddenColumnCount = 0;

            for (int i = 0; i < stopIndex; ++i)
            {
                if (!_columns[i].Visible)
                    hiddenColumnCount++;
            }
            return hiddenColumnCount;
        }

        private void RenderEvents(IStructure[] values)
        {
            _listView.BeginUpdate(); // Begin, EndUpdate aids in optimizing as items are created
            _listView.Items.Clear();
            int index = 0;
            foreach (IStructure eventData in values)
            {
                try
                {
                    ListViewItem item = new ListViewItem(ExtractStrings(eventData));
                    AssociateEventWithUI(item, eventData);
                    _listView.AddItem(item);
                }
                catch (Exception)
                {
                    System.Diagnostics.Trace.WriteLine("Invalid event data; event ignored.", "EventStatus");
                    System.Diagnostics.Trace.WriteLine(eventData.ToString(), "EventStatus");
                }
                index++;
            }
            _listView.Sort();
            _listView.EndUpdate();
        }

        private string[] ExtractStrings(IStructure eventData)
        {
            string[] columnStrings = new string[_listView.Columns.Count];

            // Column number within the list view, which holds only visible columns
            int columnNumber = 0;
            foreach (ViewColumn column in _listView.Columns)
            {
                TextValue attribute = column.ExtractValue(_parameter, eventData);
                // If null (because the parameter data is invalid), the string is empty.
                columnStrings[columnNumber] = attribute != null ? attribute.AsString() : string.Empty;
                columnNumber++;
            }
            return columnStrings;
        }

        private void AssociateEventWithUI(ListViewItem item, IStructure eventData)
        {
            int eventNumber = int.Parse(eventData.Value[0].ToString());
            item.Tag = eventNumber;
        }

        private void UpdateStatusPresentation
            (ParameterStatus status, int iconImageIndex)
        {
            UpdateCommandButtonsEnabled();
            _exportButton.Enabled = status == ParameterStatus.Available;
            _listView.Enabled = status == ParameterStatus.Available;
            _iconLabel.Visible = status == ParameterStatus.InsufficientAccessLevel ||
                status == ParameterStatus.DoesNotExist;
            _iconLabel.ImageIndex = iconImageIndex;

            _toolTip.SetToolTip(_iconLabel, ParameterStatusTextImageMap.GetText(status));
            _toolTip.Active = _iconLabel.Visible;
            UpdateColumnPresentation(status);
        }

        private void UpdateCommandButtonsEnabled()
        {
            foreach (CommandButton button in _commandButtonFlowLayoutPanel.Controls)
            {
                button.Enabled = _parameter != null && _parameter.IsCommandAuthorized &&
                    (button.IsCommandAll || _listView.SelectedItems.Count > 0);
            }
        }

        private void UpdateColumnPresentation(ParameterStatus status)
        {
            _listView.ColumnWidthChanged -= _listView_ColumnWidthChanged;
            foreach (ViewColumn column in _listView.Columns)
            {
                if (status == ParameterStatus.Available && !ContainsAttribute(column))
                {
                    _listView.SmallImageList = ComponentImageList.Singleton;
                    column.ImageIndex = 0;
                }
                else
                {
                    int oldImageIndex = column.ImageIndex;
                    column.ImageIndex = -1;
                    if (oldImageIndex != -1)
                        RefreshColumnImage(column);
                }
            }
            _listView.ColumnWidthChanged += _listView_ColumnWidthChanged;
        }

        private void RefreshColumnImage(ViewColumn column)
        {
            // ListView doesn't refresh unless the data is changed
            // the first time, so update the data so the image updates
            if (column.Visible)
            {
                _columns.CollectionChanged -= _columns_ListChanged;
                foreach (ViewColumn vi in _columns)
                {
                    vi.PropertyChanged -= _columns_PropertyChanged;
                }
                int index = _listView.Columns.IndexOf(column);
                _listView.Columns.Remove(column);

                _listView.Columns.Insert(index, column);
                _columns.CollectionChanged += _columns_ListChanged;
                foreach (ViewColumn vi in _columns)
                {
                    vi.PropertyChanged += _columns_PropertyChanged;
                }
            }
        }
        /// <summary>
        /// Tests if column is an event attribute.
        /// If the column name consists of a data type with bit vector descriptors, tests
        /// the combination of the two.
        /// </summary>
        private bool ContainsAttribute(ViewColumn column)
        {
            foreach (EventStatusDescriptor.AttributeDescriptor attribute in _descriptor.Attributes)
            {
                if (attribute.DataTypeDescriptor is BitVectorDescriptor)
                {
                    // Bit vector -- test combination of data type name and bit name.
                    foreach (ParameterName name in ((BitVectorDescriptor)attribute.DataTypeDescriptor).BitNames)
                    {
                        if (name != null && column.ColumnName.Equals(attribute.Name + ":" + name.DisplayName))
                            return true;
                    }
                }
                else
                {
                    // Not a bit vector -- test attribute name.
                    if (column.ColumnName.Equals(attribute.Name))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The tool control's window has been create; additional setup may now be done.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            ConfigureButtons(); // Must do this because handle doesn't get created until now.
        }

        private void ConfigureButtons()
        {
            int BUTTON_MARGIN = 10; // pixels
            _exportButton.Location = new Point(Width - _exportButton.Width - BUTTON_MARGIN, _exportButton.Location.Y);
            foreach (CommandButton commandButton in _commandButtonFlowLayoutPanel.Controls)
                commandButton.Click -= _commandButton_Click;
            _commandButtonFlowLayoutPanel.Controls.Clear();
            if (this.Commands != null)
            {
                foreach (KeyValuePair<EventStatusDescriptor.CommandDescriptor, LocalizedString> keyValuePair in this.Commands)
                {
                    CommandButton commandButton = new CommandButton(keyValuePair.Value.ToString(), keyValuePair.Key);
                    commandButton.Click += _commandButton_Click;
                    // FlowDirection is RightToLeft. Add control inserting control
                    // as a child at first position so the first command appears at the far right.
                    _commandButtonFlowLayoutPanel.Controls.Add(commandButton);
                    _commandButtonFlowLayoutPanel.Controls.SetChildIndex(commandButton, 0);
                }
            }
            UpdateCommandButtonsEnabled();
        }

        private void StatusChanged(IStructure[] values)
        {
            if (_parameter == null)
                return;
            RenderEvents(values);
        }
        #endregion

        #region Event Handlers

        private void _columns_ListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                if(_columns[e.NewStartingIndex].Visible)
                    MoveListViewColumn(e.NewStartingIndex);

                SignalColumnsChanged();
            }
        }

        private void _columns_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ViewColumn viewColumn = sender as ViewColumn;
            if (_listView.Columns.Contains(viewColumn) && !viewColumn.Visible)
            {
                int viewColumnIndex = _listView.Columns.IndexOf(viewColumn);
                _listView.Columns.Remove(viewColumn);
                foreach (ListViewItem item in _listView.Items)
                {
                    Color color = item.SubItems[viewColumnIndex].BackColor;
                    item.SubItems.RemoveAt(viewColumnIndex);
                    // Heuristic to maintain consistent column colors
                    if (viewColumnIndex == 0)
                        item.BackColor = color;
                }
            }
            else if (!_listView.Columns.Contains(viewColumn) && viewColumn.Visible)
                InsertListViewColumn(viewColumn, this.Columns.IndexOf(viewColumn));
            SignalColumnChanged(viewColumn);
        }

        private void _listView_ColumnReordered(object sender, System.Windows.Forms.ColumnReorderedEventArgs e)
        {
            
            int destination = e.NewDisplayIndex;
            // Need to adjust the the drag index because the _columns list contains hidden columns.
            // Increase the destination by the number of hidden columns to the left of
            // the column currently shown at the new display index.
            foreach (ViewColumn column in _listView.Columns)
            {
                if (column.DisplayIndex == e.NewDisplayIndex)
                    destination += GetHiddenColumnCountUpTo(_columns.IndexOf(column));
            }

            _columns.CollectionChanged -= _columns_ListChanged;
            foreach (ViewColumn vi in _columns)
            {
                vi.PropertyChanged -= _columns_PropertyChanged;
            }
            _columns.Remove(e.Header as ViewColumn);
            _columns.Insert(destination, e.Header as ViewColumn);
            _columns.CollectionChanged += _columns_ListChanged;
            foreach (ViewColumn vi in _columns)
            {
                vi.PropertyChanged += _columns_PropertyChanged;
            }
           SignalColumnsChanged();
        }

        private void _listView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            SignalColumnChanged(_listView.Columns[e.ColumnIndex]);
        }

        private void _listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateCommandButtonsEnabled();
        }

        private void _commandButton_Click(object sender, EventArgs e)
        {
            List<int> selectedItemNumbers = new List<int>();
            foreach (ListViewItem item in _listView.SelectedItems)
            {
                selectedItemNumbers.Add((int)item.Tag);
            }
            CommandButton button = (CommandButton)sender;
            _parameter.Command(button.CommandDescriptor, selectedItemNumbers.ToArray());
        }

        private void _exportButton_Click(object sender, EventArgs e)
        {
            _exportFileDialog.InitialDirectory = ApplicationProperties.Singleton.ToolDocumentFileDirectory;
            if (_exportFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    if (WarnReadOnlyFile(_exportFileDialog.FileName))
                        return;
                    System.IO.Stream stream = _exportFileDialog.OpenFile();
                    try
                    {
                        Cursor = System.Windows.Forms.Cursors.WaitCursor;
                        DataAccess.Formatters.HierarchichalSettingsFormatter formatter = new DataAccess.Formatters.HierarchichalSettingsFormatter(stream);
                        RenderHeader(formatter);
                        List<string[]> columns = new List<string[]>();
                        foreach (ListViewItem listViewItem in _listView.Items)
                        {
                            string[] cellTextArray = new string[listViewItem.SubItems.Count];
                            int cellIndex = 0;
                            foreach (ListViewItem.ListViewSubItem subItem in listViewItem.SubItems)
                            {
                                cellTextArray[cellIndex] = subItem.Text;
                                cellIndex++;
                            }
                            columns.Add(cellTextArray);
                        }
                        string[] names = new string[_listView.Columns.Count];
                        int index = 0;
                        foreach (ViewColumn viewColumn in _listView.Columns)
                        {
                            names[index] = viewColumn.HeaderText.ToString();
                            index++;
                        }
                        formatter.RenderEventStatusParameter(_descriptor.Name, names, columns);
                        formatter.Close();
                    }
                    finally
                    {
                        stream.Close();
                        Cursor = System.Windows.Forms.Cursors.Default;
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(this, "Unable to export.\n\n" + exception.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Renders the export header with date, application and SID file name.
        /// </summary>
        private void RenderHeader(DataAccess.Formatters.HierarchichalSettingsFormatter formatter)
        {
            string[,] keyValuePairs = new string[2, 3];
            keyValuePairs[0, 0] = "Date:";
            keyValuePairs[1, 0] = DateTime.Now.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo);
            keyValuePairs[0, 1] = "Application:";
            keyValuePairs[1, 1] = _applicationDescription;
            keyValuePairs[0, 2] = "SID File Name:";
            keyValuePairs[1, 2] = _applicationIdentifier.AsFilename;
            formatter.RenderHeader(_parameter.Descriptor.Name.DisplayName,
                keyValuePairs, _parameter.Descriptor.Description);
        }

        private bool WarnReadOnlyFile(string filePath)
        {
            if (System.IO.File.Exists(filePath) &&
                (System.IO.File.GetAttributes(filePath) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
            {
                MessageBox.Show(this,
                    "Cannot save the file '" +
                    System.IO.Path.GetFileName(filePath) +
                    "'. The file exists and is marked Read-only. Save the file with a different file name or to another location.",
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            return false;
        }

        #endregion
        #region IParameterDocumentUser

        /// <summary>
        /// Called after the document has been initialized.
        /// </summary>
        /// <param name="paramDocument">The parameter document.</param>
        /// <param name="pollingGroup">The polling group the tool should use as default
        /// </param>
        public void ParametersAvailable(IParameterDocument paramDocument,
            IParameterPollingGroup pollingGroup)
        {
            if (paramDocument.SidDocument != null)
            {
                _applicationIdentifier = paramDocument.SidDocument.Identifier;
                _applicationDescription =
                    paramDocument.SidDocument.ApplicationDescription;
            }
            _parameter = paramDocument.GetEventStatusParameter(
                _toolParameterName.ParameterName);
            if (_parameter == null)
            {
                UpdateStatusPresentation(
                    ParameterStatus.DoesNotExist, 0);
                return;
            }

            Descriptor = _parameter.Descriptor;
            Commands = CreateLocalizedCommands(_parameter.Descriptor);
            foreach (ViewColumn viewColumn in Columns)
            {
                viewColumn.DescriptorChanged(_parameter.Descriptor);
            }
            SecurityLevelChanged(pollingGroup);
        }

        /// <summary>
        /// Called after the parameter document has been shutdown.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            _applicationIdentifier = null;
            _applicationDescription = null;
            if (_parameter != null)
            {
                _parameter.StatusChanged -= StatusChanged;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter = null;
            }
            if (Columns != null)
            {
                foreach (ViewColumn viewColumn in Columns)
                {
                    viewColumn.DescriptorChanged(_descriptor);
                }
            }            
            UpdateStatusPresentation(ParameterStatus.CommunicationInterrupted, -1);
        }

        /// <summary>
        /// Called after security level has changed.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if (_parameter == null)
                return;
            if (_parameter.IsReadAuthorized)
            {
                _parameter.StatusChanged -= StatusChanged;
                _parameter.StatusChanged += StatusChanged;
                _parameter.AddToPollingGroup(pollingGroup, this);
                UpdateStatusPresentation(ParameterStatus.Available, -1);
            }
            else
            {
                _parameter.StatusChanged -= StatusChanged;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                UpdateStatusPresentation(ParameterStatus.InsufficientAccessLevel, 1);
            }
        }

        public void Register(ParameterDocumentUserRegistry registrationService,
            DataAccess.ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            registrationService.UnregisterParameterDocumentUser(this);
        }

        #endregion

        #region Utility methods

        private Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>
            CreateLocalizedCommands(EventStatusDescriptor descriptor)
        {
            Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> commands =
                new Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>();
            if (descriptor.Commands != null)
            {
                foreach (EventStatusDescriptor.CommandDescriptor commandDescriptor in descriptor.Commands)
                {
                    LocalizedString localizedString = Commands != null && Commands.ContainsKey(commandDescriptor) ?
                        Commands[commandDescriptor] : new LocalizedString(commandDescriptor.Name);
                    commands.Add(commandDescriptor, localizedString);
                }
            }
            return commands;
        }

        #endregion

        #region IServiceProvider

        /// <summary>
        /// Gets a service.
        /// </summary>
        public object GetService(Type serviceType)
        {
            // Get the service from the parent
            IServiceProvider serviceProvider = Parent as IServiceProvider;
            if (serviceProvider == null)
                return null;
            return serviceProvider.GetService(serviceType);
        }

        #endregion
    }
}
