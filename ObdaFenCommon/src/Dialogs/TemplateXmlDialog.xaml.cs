/*
 * A dialog that collects a template name and group, checking the name against invalid file-name
 * characters and against an optional list of existing names. An invalid name gets a red border and
 * disables OK. A name matching an existing one gets a blue border but still counts as valid. Both
 * properties raise PropertyChanged so bindings can follow them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObdaFen.Common.Dialogs
{
    public partial class TemplateXmlDialog : Window, INotifyPropertyChanged
    {
        #region Constructors...

        /// <summary>
        /// Default Constructor
        /// </summary>
        public TemplateXmlDialog()
        {
            // Must run before the defaults are set, because the TemplateName setter touches
            // NameTextBox and OKButton.
            InitializeComponent();

            TemplateName = "MyTemplate";
            TemplateGroup = "MyGroup";

            // Null means no conflict check is made.
            mExistingNames = null;
        }

        /// <summary>
        /// The chained constructor validated the default name before any existing names were known,
        /// so validation runs again once mExistingNames is set.
        /// </summary>
        public TemplateXmlDialog(IEnumerable<string> groups, IEnumerable<string> names) : this()
        {
            //Populate auto-complete text box
            GroupTextBox.Add(groups);

            mExistingNames = names;

            ValidateName();
        }

        #endregion

        #region Events...

        /// <summary>
        /// Occurs when a property value changes on this class
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods...

        private void UpdateProperty(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true for a non-blank name with no invalid file-name characters, so "  " fails. A
        /// name that conflicts with an existing one changes only the border and tooltip and still
        /// returns true.
        /// </summary>
        private bool ValidateName()
        {
            //Determine whether or not the specified template is valid...
            var valid = !string.IsNullOrWhiteSpace(mTemplateName) && mTemplateName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;

            //Provide visual feedback if the name is not valid...
            if (!valid)
            {
                NameTextBox.SetValue(BorderBrushProperty, Brushes.Red);
                NameTextBox.SetValue(ToolTipProperty, "Template name is not valid");
            }

            //Determine if there is a conflicting names...
            else if (mExistingNames != null && mExistingNames.Contains(mTemplateName) == true)
            {
                NameTextBox.SetValue(BorderBrushProperty, Brushes.DodgerBlue);
                NameTextBox.SetValue(ToolTipProperty, "Template name is in conflict with existing template");
            }

            else if (valid == true)
            {
                NameTextBox.ClearValue(BorderBrushProperty);
                NameTextBox.ClearValue(ToolTipProperty);
            }

            return valid;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Pressing OK with an invalid name closes the dialog with a false result.
            DialogResult = ValidateName();
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Refreshes the border and tooltip from the stored name on every edit.
        /// </summary>
        private void OnTemplateNameTextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateName();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Clears the suggestions added to GroupTextBox when the window closes.
            GroupTextBox.AutoCompleteItems.Clear();

            base.OnClosed(e);
        }

        #endregion

        #region Fields...

        private string mTemplateName;
        private string mTemplateGroup;

        private IEnumerable<string> mExistingNames;

        #endregion

        #region Properties...

        public string TemplateName
        {
            get { return mTemplateName; }

            set
            {
                // Stored before validating, because ValidateName reads the field rather than the
                // value being set.
                mTemplateName = value;

                //Determine whether or not the specified template is valid...
                if (ValidateName() == false)
                    NameTextBox.Dispatcher.Invoke(new Action(() =>
                    {
                        NameTextBox.SetValue(BorderBrushProperty, Brushes.Red);

                        //Disable OK button if the template name is not valid
                        OKButton.IsEnabled = false;
                    }));


                else
                    NameTextBox.Dispatcher.Invoke(new Action(() =>
                    {
                        NameTextBox.ClearValue(BorderBrushProperty);

                        //Enable the OK button
                        OKButton.IsEnabled = true;
                    }));

                // Raised after the UI reflects the new name.
                UpdateProperty("TemplateName");
            }
        }

        public string TemplateGroup
        {
            get { return mTemplateGroup; }

            set
            {
                mTemplateGroup = value;
                // The group is not validated; any value, including null, is stored and announced.
                UpdateProperty("TemplateGroup");
            }
        }

        #endregion
    }
}
