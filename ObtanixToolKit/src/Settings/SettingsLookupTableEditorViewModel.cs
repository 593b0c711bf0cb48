/*
 * Hosts a lookup table or array editing control inside a dialog and acts as that control's service
 * provider. Each constructor picks the control from its descriptor, wraps it in a
 * ServiceProviderPanel built around this object, and sets the title. Table exposes the panel
 * rather than the raw control. Parameter availability is forwarded to the control,
 * write-constraint changes update WriteConstraintText, and closing is vetoed while the control
 * fails to commit its value.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Dictionary;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// The four constructors form two pairs that differ only in owner type, a WinForms IWin32Window
    /// or a WPF Window. Within each pair, one takes a lookup table descriptor and the other a
    /// single array parameter.
    /// </summary>
    internal class SettingsLookupTableEditorViewModel : WpfUtility.DialogViewModel, INotifyPropertyChanged, IWriteConstraintChangeService, IParameterDocumentUser, IParameterDocumentUserRegistryUser, IServiceProvider
    {
        // Private Fields
        private string _writeConstraintText;
        /// <summary>
        /// The editing control itself; the closing check and parameter forwarding use it directly,
        /// while the view sees it only through the wrapping panel.
        /// </summary>
        private System.Windows.Forms.Control _table;
        private ServiceProviderPanel _serviceProviderPanel;
        private readonly IUserInteraction _userInteraction; 

        // Constructors
        public SettingsLookupTableEditorViewModel(System.Windows.Window view, IUserInteraction userInteraction, LookupTableDescriptor lookupTableDescriptor, NumberFormat numberFormat, IWin32Window owner) : base(view, owner)
        {
            // An index count of exactly one gives LookupTable2D; any other count, including zero,
            // gives LookupTable3D.
            if (lookupTableDescriptor.IndexCount == 1)
            {
                _table = new LookupTable2D(lookupTableDescriptor);
            }
            else
            {
                _table = new LookupTable3D(lookupTableDescriptor);
            }
            _userInteraction = userInteraction;
            InitializeProperties(lookupTableDescriptor.OutputArrayDescriptor.Name);
            // Subscribed only when the base class exposes a view; the handler removes itself once
            // closing goes ahead.
            if (View != null) View.Closing += view_Closing;
        }

        public SettingsLookupTableEditorViewModel(System.Windows.Window view, IUserInteraction userInteraction, ParameterDescriptor arrayParamDescriptor, NumberFormat numberFormat, IWin32Window owner) : base(view, owner)
        {
            // An array parameter always gets the one-dimensional Array1D control.
            _table = new Array1D(arrayParamDescriptor);
            _userInteraction = userInteraction;
            InitializeProperties(arrayParamDescriptor.Name);
            if (View != null) View.Closing += view_Closing;
        }

        public SettingsLookupTableEditorViewModel(System.Windows.Window view, IUserInteraction userInteraction, LookupTableDescriptor lookupTableDescriptor, NumberFormat numberFormat, System.Windows.Window owner) : base(view, owner)
        {
            if (lookupTableDescriptor.IndexCount == 1)
            {
                _table = new LookupTable2D(lookupTableDescriptor);
            }
            else
            {
                _table = new LookupTable3D(lookupTableDescriptor);
            }
            _userInteraction = userInteraction;
            InitializeProperties(lookupTableDescriptor.OutputArrayDescriptor.Name);
            if (View != null) View.Closing += view_Closing;
        }

        public SettingsLookupTableEditorViewModel(System.Windows.Window view, IUserInteraction userInteraction, ParameterDescriptor arrayParamDescriptor, NumberFormat numberFormat, System.Windows.Window owner) : base(view, owner)
        {
            _table = new Array1D(arrayParamDescriptor);
            _userInteraction = userInteraction;
            InitializeProperties(arrayParamDescriptor.Name);
            if (View != null) View.Closing += view_Closing;
        }
        /// <summary>
        /// Only controls implementing ILookupTableControl get a commit attempt. If CommitValue
        /// returns false, closing is cancelled and the handler stays attached for the next try.
        /// Once closing is allowed, the handler is removed so it cannot run again.
        /// </summary>
        private void view_Closing(object sender, CancelEventArgs e)
        {
            if (_table != null && _table is ILookupTableControl)
            {
                e.Cancel = !(_table as ILookupTableControl).CommitValue();
            }
            if (!e.Cancel) View.Closing -= view_Closing;
        }

        // Events
        public event PropertyChangedEventHandler PropertyChanged;

        // Public Properties
        public System.Windows.Forms.Control Table
        {
            // Returns the panel built around this object as service provider, not the raw control.
            get { return _serviceProviderPanel; }
        }

        public string Title { get; private set; }

        // IWriteConstraintChangeService
        #region IWriteConstraintChangeService Members

        public void WriteConstraintChanged(string displayableWriteConstraint)
        {
            // Going through the property setter raises PropertyChanged for WriteConstraintText.
            WriteConstraintText = displayableWriteConstraint;
        }

        #endregion

        // Properties
        public string WriteConstraintText
        {
            get { return _writeConstraintText; }
            set
            {
                _writeConstraintText = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("WriteConstraintText"));
                }
            }
        }

        /// <summary>
        /// Forwarded to the control; the cast throws InvalidCastException if the control does not
        /// implement IParameterDocumentUser.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            ((IParameterDocumentUser)_table).ParametersAvailable(paramDocument, pollingGroup);
        }

        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            ((IParameterDocumentUser)_table).ParametersUnavailable(pollingGroup);
        }

        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            
        }

        public void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            
        }

        public void Unregister(ParameterDocumentUserRegistry registry)
        {
            
        }

        #region IServiceProvider Members

        /// <summary>
        /// Answers only two service types: itself for write-constraint changes, and the injected
        /// user interaction. Every other request gets null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWriteConstraintChangeService)) return this;
            if (serviceType == typeof(IUserInteraction)) return _userInteraction;
            return null;
        }

        #endregion

        // Private Methods
        private void InitializeProperties(ParameterName tableName)
        {
            // Needs _table to be set already, which each constructor does before calling this.
            _table.Enabled = true;
            _serviceProviderPanel = new ServiceProviderPanel(this);
            _serviceProviderPanel.Controls.Add(_table);

            // The title is "Edit " followed by the string form of the parameter name.
            Title = "Edit " + tableName;
        }
    }
}
