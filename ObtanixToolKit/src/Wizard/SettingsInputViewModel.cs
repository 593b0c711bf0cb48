/*
 * Serves as the data context for the settings input view, exposing the settings file and parameter
 * descriptors to bind. It also acts as a service provider that answers with itself for the write
 * constraint change and parent window services. A write constraint reported through
 * WriteConstraintChanged is stored and raises PropertyChanged, so the bound status text updates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Utility;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// This class is the ViewModel for the SettingsInput view
    /// </summary>
    internal class SettingsInputViewModel : IServiceProvider, IWin32WindowService, IWriteConstraintChangeService, INotifyPropertyChanged
    {
        #region Fields

        private readonly IList<IParameterDescriptor> _descriptors;
        private readonly ISettingsFile _settingsFile;
        private string _writeConstraint;
        private IWin32Window _parentWindow; 
        #endregion

        #region Constructors

        public SettingsInputViewModel(ISettingsFile settingsFile, IList<IParameterDescriptor> descriptors, IWin32Window parentWindow)
        {
            _descriptors = descriptors;
            _settingsFile = settingsFile;
            _parentWindow = parentWindow; }
        #endregion

        #region Properties
        public IList<IParameterDescriptor> ParameterDescriptors
        {
            get { return _descriptors; }
        }

        public ISettingsFile SettingsFile
        {
            get { return _settingsFile; }
        }

        #endregion
        
        #region IServiceProvider

        /// <summary>
        /// Only the two services implemented here are provided; any other type gives null, which
        /// callers must handle.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof (IWriteConstraintChangeService))
                return this;

            if (serviceType == typeof(IWin32WindowService))
                return this;

            return null;
        }

        #endregion
        
        #region IWin32WindowService Implementation
        
        public IWin32Window GetParentWindow()
        {
            // Returns the window passed to the constructor; in ConvertSettings.EditSettings this
            // is the wizard.
            return _parentWindow;
        }

        #endregion

        #region IWriteConstraintChangeService

        public void WriteConstraintChanged(string displayableWriteConstraint)
        {
            // The stored text is the displayable form given by the caller, not converted here.
            WriteConstraint = displayableWriteConstraint;
        }

        public string WriteConstraint
        {
            get { return _writeConstraint; }
            private set
            {
                _writeConstraint = value;
                // The lambda names WriteConstraint for the Notify extension, which raises
                // PropertyChanged for that property.
                SignalPropertyChanged(() => WriteConstraint);
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }
        #endregion
    }
}
