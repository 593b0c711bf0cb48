using System;
using System.Linq;
using System.Windows;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.Licensing;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace Obtanix.ToolKit
{
    public class AboutViewModel : DialogViewModel, INotifyPropertyChanged
    {
        // This variable controls how long the application will last 
        // before disabling itself
        private static readonly DateTime ExpirationDate = new DateTime(2018, 2, 1, 23, 59, 59); 

        private ILicenseProvider _licenseProvider;
        private IUserInteraction _userInteraction;

        public AboutViewModel(Window view, Window owner, IServiceProvider serviceProvider) : base(view, owner)
        {
            _userInteraction = new WpfUserInteraction(view, "ToolKit");

            Title = "About " + System.Windows.Forms.Application.CompanyName + " " + System.Windows.Forms.Application.ProductName;

            string[] versionNumbers = System.Windows.Forms.Application.ProductVersion.Split('.');

            Version = System.Windows.Forms.Application.CompanyName + " " + System.Windows.Forms.Application.ProductName + " " + versionNumbers[0] + "." + versionNumbers[1];
            Build = versionNumbers[2];
            Revision = versionNumbers[3];
            Copyright = "Copyright " + Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright;

            // A missing service gives null, and the null checks in SetLicenseInfoText and
            // CanVerifyLicense depend on that; a registered object of another type makes the cast
            // throw.
            _licenseProvider = (ILicenseProvider)serviceProvider.GetService(typeof(ILicenseProvider));

            // Runs in the constructor so LicenseInformation has a value before any binding reads
            // it; nobody has subscribed to PropertyChanged yet, so no event fires here.
            SetLicenseInfoText();
        }

        private void SetLicenseInfoText()
        {
            LicenseInformation = "Standard License";
            if (_licenseProvider != null && _licenseProvider.IsDeveloperLicenseAuthorized)
            {
                LicenseInformation = "Developer License";
            }

            // LicenseInformation has a plain private setter, so this is the only place its change
            // is announced to bindings.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("LicenseInformation"));
            }
        }

        #region strings

        /// <summary>
        /// Evaluated on every read against the local clock; it is true only strictly after
        /// ExpirationDate, so the exact expiration instant still counts as not expired.
        /// </summary>
        public static bool IsPreliminaryExpired
        {
            get
            {
                // true once the expiration date has passed
                return DateTime.Now.CompareTo(ExpirationDate) > 0;
            }
        }

        public string Title
        {
            get;
            private set;
        }

        public string Version
        {
            get;
            private set;
        }

        public string Build
        {
            get;
            private set;
        }

        public string Revision
        {
            get;
            private set;
        }

        public string Copyright
        {
            get;
            private set;
        }

        public string LicenseInformation
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// VerifyLicense dereferences _licenseProvider without a null check, so it relies on this
        /// returning false when no provider was found.
        /// </summary>
        public bool CanVerifyLicense()
        {
            return _licenseProvider != null && !_licenseProvider.IsDeveloperLicenseAuthorized;
        }

        // Queries the current license provider for a new verification of the license file.  Usually obtained from the file system.
        public void VerifyLicense(object parameter)
        {
            // Paired with StopWaiting in the finally block so the wait state ends even when
            // verification throws.
            _userInteraction.Wait();

            try
            {
                // Attached only around the VerifyLicense call, so authorization changes raised
                // during verification update the text, and later changes do not reach this dialog.
                _licenseProvider.LicenseAuthorizationChanged += SetLicenseInfoText;

                bool licenseFound = _licenseProvider.VerifyLicense();

                // Only a false result is reported; a successful verification shows no message and
                // relies on the change event to update the text.
                if (!licenseFound)
                {
                    _userInteraction.InformUser("Verify License", "No license file found.");
                }

                _licenseProvider.LicenseAuthorizationChanged -= SetLicenseInfoText;
            }
            finally
            {
                _userInteraction.StopWaiting();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
    }

}
