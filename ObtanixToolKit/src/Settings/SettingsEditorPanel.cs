/*
 * SettingsEditorPanel is a WinForms panel that builds one editing row per parameter descriptor
 * inside a single ParameterGroup and binds those rows to a settings file through a
 * ParameterDocumentUserRegistry. The group is registered with the registry in the constructor,
 * using a polling provider that returns NullParameterPollingGroup.Singleton. AddRows creates rows
 * by descriptor type, then announces the settings file to the registry. Clear announces it
 * unavailable, drops the listeners and disposes every row. Settings should be set before AddRows,
 * and DisplayFullParameterName and the number format only reach rows built or present at the time
 * they are applied.
 */
namespace Obtanix.ToolKit.Settings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;
    using DataAccess;
    using Localize;
    using Sid;
    using Sid.Descriptors;
    using Tool;
    using ToolKit.Tool.ParameterGroup;

    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2101:MethodMustNotContainMoreThanOneEmptyLine", Justification = "Read-only members are causing StyleCop.Plus to throw false errors.")]
    public class SettingsEditorPanel : ServiceProviderPanel
    {
        /// <summary>
        /// Subtracted from the panel height when the group is reset in ClearParameterGroup; a
        /// 300-pixel panel gives a 295-pixel group.
        /// </summary>
        private static int _parameterGroupPadding = 5;
        private ParameterDocumentUserRegistry _parameterDocumentUserRegistry;
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate;
        private ISettingsFile _settingsFile;
        /// <summary>
        /// Read only inside CreateRowsAndAdd, so changing it does not relabel rows that already
        /// exist.
        /// </summary>
        private bool _displayFullParameterName;
        private readonly IUserInteraction _userInteraction;

        private IContainer components;
        private ParameterGroup _parameterGroup;

        /// <summary>
        /// The service provider goes to the base panel; the parameterless constructor passes null.
        /// </summary>
        public SettingsEditorPanel(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            this.InitializeComponent();

            _parameterGroup.Width = Width;
            // Matching the panel width and anchoring left and right makes the group stretch
            // horizontally with the panel.
            _parameterGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            _pollingGroupProviderDelegate = GetPollingGroup;
            _parameterDocumentUserRegistry = new ParameterDocumentUserRegistry();

            // Registration must come before the registry's ParametersAvailable call in AddRows, or
            // the group would not receive the settings file.
            _parameterGroup.Register(_parameterDocumentUserRegistry, _pollingGroupProviderDelegate);

            // This panel is the owner for dialogs opened by Array1DRow and LookupTableRow, which
            // receive this object.
            _userInteraction = new WinFormsUserInteraction(this, Application.ProductName);
        }

        public SettingsEditorPanel()
           : this(null)
        {
        }

        public ISettingsFile Settings
        {
            get
            {
                return _settingsFile;
            }

            set
            {
                _settingsFile = value;
            }
        }

        public bool DisplayFullParameterName
        {
            get
            {
                return _displayFullParameterName;
            }

            set
            {
                _displayFullParameterName = value;
            }
        }

        /// <summary>
        /// Applies only to rows already in the group that implement IFormatable. Rows added later
        /// start from the application's decimal precision, so call this again after AddRows to keep
        /// a chosen format.
        /// </summary>
        public void SetNumberFormat(NumberFormat format)
        {
            // Set the format for each of the controls
            foreach (Control control in _parameterGroup.Controls)
            {
                if (control is IFormatable)
                {
                    (control as IFormatable).NumberFormat = format;
                }
            }
        }

        /// <summary>
        /// The finally block shows the group, announces the settings file and resets the cursor
        /// even if row creation throws. Any rows added before the exception stay in the group.
        /// </summary>
        public void AddRows(IList<IParameterDescriptor> descriptors)
        {
            try
            {
                // Don't show the parameter group until all the sorting is done.
                _parameterGroup.Hide();

                CreateRowsAndAdd(descriptors);
            }
            finally
            {
                // Forces a layout pass over the newly added rows before the group becomes visible.
                _parameterGroup.ResumeLayout(true);
                _parameterGroup.Show();

                // The settings file is handed to every registered row; if Settings has not been
                // set, null is passed.
                _parameterDocumentUserRegistry.ParametersAvailable(_settingsFile);
                Cursor = Cursors.Default;
            }
        }

        public void Clear()
        {
            ClearParameterGroup();
        }

        /// <summary>
        /// Sums the heights of all rows in the group and ignores their positions and margins. For
        /// example, three 25-pixel rows give 75, and an empty group gives 0.
        /// </summary>
        public int GetRowYCoordinate()
        {
            int yHeight = 0;

            // Get the cumulative row  y coordinate
            foreach (Control control in _parameterGroup.Controls)
            {
                yHeight += control.Height;
            }

            return yHeight;
        }

        private IParameterPollingGroup GetPollingGroup()
        {
            return NullParameterPollingGroup.Singleton;
        }

        private void ClearParameterGroup()
        {
            // Hide the parameter group so it doesn't flicker while clearing.
            _parameterGroup.Hide();

            // The document is withdrawn before the listeners are cleared, so the current rows are
            // told while they are still registered.
            _parameterDocumentUserRegistry.ParametersUnavailable(_settingsFile);
            _parameterDocumentUserRegistry.ClearListeners();
            // Always taking index 0 avoids changing the collection under a foreach. Removal alone
            // does not dispose a control, so each row is disposed explicitly.
            while (_parameterGroup.Controls.Count > 0)
            {
                Control control = _parameterGroup.Controls[0];
                _parameterGroup.Controls.Remove(control);
                control.Dispose();
            }

            // Make sure the height gets back to the default
            _parameterGroup.Height = Height - _parameterGroupPadding;
            _parameterGroup.ResumeLayout(true);
            _parameterGroup.Show();
        }

        /// <summary>
        /// The first matching branch picks the row type, and a descriptor that matches none is
        /// skipped silently. Examples are a ParameterDescriptor with another data type or a time
        /// descriptor that is not DateTime.
        /// </summary>
        private void CreateRowsAndAdd(IList<IParameterDescriptor> descriptors)
        {
            Control control = null;
            string[] variableNameArray = null;
            foreach (IParameterDescriptor descriptor in descriptors)
            {
                control = null;
                if (descriptor is ParameterDescriptor)
                {
                    ParameterDescriptor parameterDescriptor = (ParameterDescriptor)descriptor;
                    // Only the branches that set an identifier from here use it. When full names
                    // are off, it is overwritten further down.
                    LocalizedString identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(null, parameterDescriptor.Name));
                    if (parameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
                    {
                        CheckBoxRow checkboxRow = new CheckBoxRow();
                        checkboxRow.ParameterName = parameterDescriptor.Name;
                        checkboxRow.Identifier = identifier;  // Set the identifier based on the parameter name
                        checkboxRow.UpdateContinuously = false;
                        control = checkboxRow;
                    }
                    else if (parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
                    {
                        EnumerationRow enumerationRow = new EnumerationRow(parameterDescriptor, identifier, false, false);
                        enumerationRow.UnitsText = new LocalizedString(parameterDescriptor.Units);
                        control = enumerationRow;
                    }
                    else if (parameterDescriptor.DataTypeDescriptor is StringDescriptor)
                    {
                        StringRow stringRow = new StringRow();
                        stringRow.ParameterName = parameterDescriptor.Name;
                        stringRow.Identifier = identifier;  // Set the identifier based on the parameter name
                        stringRow.UpdateContinuously = false;
                        stringRow.ReadOnly = false;
                        control = stringRow;
                    }
                    else if (parameterDescriptor.DataTypeDescriptor is IntegerDescriptor || parameterDescriptor.DataTypeDescriptor is FloatDescriptor || parameterDescriptor.DataTypeDescriptor is FixedRealDescriptor)
                    {
                        TextRow textRow = new TextRow();
                        textRow.ParameterName = parameterDescriptor.Name;
                        textRow.Identifier = identifier;  // Set the identifier based on the parameter name
                        textRow.UnitsText = new LocalizedString(parameterDescriptor.Units);
                        textRow.UpdateContinuously = false;
                        textRow.ReadOnly = false;
                        // Takes the application's current precision, not the last value given to
                        // SetNumberFormat.
                        textRow.NumberFormat = ApplicationProperties.Singleton.DecimalPrecision;
                        control = textRow;
                    }
                    else if (parameterDescriptor.DataTypeDescriptor is WgTimeDescriptor && ((WgTimeDescriptor)parameterDescriptor.DataTypeDescriptor).Type == WgTimeDescriptor.WgTimeType.DateTime)
                    {
                        DateTimeRow timeRow = new DateTimeRow();
                        timeRow.ParameterName = parameterDescriptor.Name;
                        timeRow.Identifier = identifier;  // Set the identifier based on the parameter name
                        timeRow.UpdateContinuously = false;
                        timeRow.ReadOnly = false;
                        control = timeRow;
                    }
                    else if (parameterDescriptor.DataTypeDescriptor is IArrayDescriptor)
                    {
                        // Array rows receive the shared user interaction so their editor dialog is
                        // owned by this panel.
                        control = new Array1DRow(new ToolParameterName(null, descriptor.Name),
                                                 parameterDescriptor, _userInteraction);
                    }
                }
                else if (descriptor is LookupTableDescriptor)
                {
                    control = new LookupTableRow(new ToolParameterName(null, descriptor.Name),
                                                 (LookupTableDescriptor)descriptor, _userInteraction);
                }
                else if (descriptor is LogicManagerDescriptor)
                {
                    control = new LogicManagerRow(new ToolParameterName(null, descriptor.Name), (LogicManagerDescriptor)descriptor);
                }

                if (control != null)
                {
                    // If we don't want to display the full name
                    // then the identifier is set to the last portion of the parameter name
                    if (!_displayFullParameterName)
                    {
                        // Every control created above is cast to IParameterGroupRow here; a
                        // control that is not one throws InvalidCastException.
                        IParameterGroupRow row = (IParameterGroupRow)control;
                        // The last element of the name's parts becomes the label; a name with
                        // parts Pump, Flow, Max is shown as Max.
                        variableNameArray = descriptor.Name.AsArray;
                        row.Identifier = new LocalizedString(variableNameArray[variableNameArray.Length - 1]);
                    }

                    // Add the control to the panel
                    _parameterGroup.AddControl(control);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._parameterGroup = new ParameterGroup();
            this.SuspendLayout();

            this._parameterGroup.Location = new System.Drawing.Point(0, 0);
            this._parameterGroup.Size = new System.Drawing.Size(200, 100);

            //
            // SettingsEditorPanel
            //
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(_parameterGroup);
            this.Name = "SettingsEditorPanel";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
