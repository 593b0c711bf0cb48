/*
 * A binding view model for the CANopen timeout, held as text in seconds. SetProtocolProperties
 * must be called first, since both the setter and the validator dereference the protocol
 * properties. Reading the IDataErrorInfo indexer for Timeout parses the text and writes it
 * straight into the properties. It then records a parse failure or a range failure in Error, which
 * drives ArePropertiesValid.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;

using Obtanix.Can;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Properties;

using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Communications
{
	public class CanOpenPropertiesViewModel : INotifyPropertyChanged, IProtocolPropertiesViewModel, IDataErrorInfo
	{
		#region Fields

		private CanOpenProtocolProperties _protocolProperties;

		/// <summary>
		/// Timeout text in seconds, formatted and parsed with the current culture.
		/// </summary>
		private string _timeout = string.Empty;
        private string _error = string.Empty;

		#endregion

		#region Properties

		/// <summary>
		/// Setting this only stores and notifies; the value reaches the protocol properties when
		/// the indexer is read for Timeout.
		/// </summary>
		public string Timeout
		{
			get { return _timeout; }
			set { _timeout = value; SignalPropertyChanged(() => Timeout); }
		}

		public bool ArePropertiesValid
		{
            get { return string.IsNullOrEmpty(Error); }
		}

		#endregion

		#region Constructor

		public CanOpenPropertiesViewModel()
		{
		}

		#endregion

		#region INotifyPropertyChanged Implementation

		public event PropertyChangedEventHandler PropertyChanged;

		private void SignalPropertyChanged(Expression<Func<object>> property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged.Notify(property);
			}
		}

		#endregion

		#region Method - Public

		public void SetProtocolProperties(IProtocolProperties protocolProperties)
		{
			_protocolProperties = (CanOpenProtocolProperties) protocolProperties;

			// Example: a 2.5-second timeout becomes "2.5", or "2,5" in a culture whose decimal
			// separator is a comma.
			Timeout = _protocolProperties.Timeout.TotalSeconds.ToString(CultureInfo.CurrentCulture);
		}

		#endregion

	    #region IDataErrorInfo Implementation

        public string Error
        {
            get { return _error; }
            // The change is raised for ArePropertiesValid, not for Error.
            private set { _error = value; SignalPropertyChanged(() => ArePropertiesValid); }
        }

        /// <summary>
        /// Only the Timeout column is checked; any other name returns the last recorded Error. A
        /// successful parse stores the timeout even when it is then out of range. Example: "abc"
        /// throws, and the exception message becomes Error; a parsed value that AreValid rejects
        /// gives "Value is out of range".
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == Obtanix.ToolKit.Tool.BindingHelper.Name(() => Timeout))
                {
                    try
                    {
                        _protocolProperties.Timeout = TimeSpan.FromSeconds(double.Parse(Timeout, CultureInfo.CurrentCulture));
                    }
                    catch (Exception e)
                    {
                        Error = e.Message;
                        return Error;
                    }
                    Error = _protocolProperties.AreValid ? string.Empty : "Value is out of range";
                }
                return Error;
            }
        }

        #endregion
    }
}
