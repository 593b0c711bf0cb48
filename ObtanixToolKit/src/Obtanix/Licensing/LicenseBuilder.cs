using System;
using System.IO;
using System.Windows.Forms;
using Obtanix.LicenseAuthorization;
using Obtanix.Encryption;
using System.Diagnostics;


namespace Obtanix.Licensing
{
    // this provides a wrapper interface around the code to support generic license
   ///  management in an application .


    // Factory to create a implementation of a license.
    public static class LicenseBuilder
    {
        /// <summary>
        /// Callers get an ILicense and never construct EvretiaLicense directly, so the license
        /// type can change here alone.
        /// </summary>
        public static ILicense CreateLicense(string licenseFilename, Byte[] softwareId, Byte[] encryptionKey)
        {
            return new EvretiaLicense(licenseFilename, softwareId, encryptionKey);
        }
    }


        // Concrete implementation of ILicense, which is our interface for the licensing.
        public class EvretiaLicense: ILicense
        {
            /// <summary>
            /// Null until IsAuthorized finds a license file or Authorize returns a key;
            /// IsOptionAvailable reports false while it stays null.
            /// </summary>
            private LicenseKey _licenseKey;   // the current license

            private Byte[] _softwareId;
            private Byte[] _encryptionKey;
            private string _licenseFilename;

            // constructor class, with paramters.
            public EvretiaLicense(string licenseFilename, Byte[] softwareId, Byte[] encryptionKey)
            {
                _licenseFilename = licenseFilename;
                _softwareId = softwareId;
                _encryptionKey = encryptionKey;
            }

            /// <summary>
            /// Dispose only drops the cached key, so a later IsAuthorized call reads the license
            /// file again.
            /// </summary>
            public void Dispose()
            {
                _licenseKey = null;
            }

            // for licensed users, return true
            // or alert them if not authorized.
            public bool IsAuthorized()
            {
                try
                {
                    // read in the license key.
                    if (_licenseKey == null)
                    {
                        // The file is read only on the first call or after Dispose; once a key is
                        // cached, later calls return true without touching the disk.
                        FileInfo fileName = new FileInfo(_licenseFilename);
                        _licenseKey = LicenseKey.Find(fileName, new RijndaelEncryption(_encryptionKey), _softwareId);
                    }

                    // Find can give no key when no matching license exists; that case is reported
                    // as unauthorized rather than as an error.
                    if (_licenseKey == null)
                    {
                        Trace.WriteLine("License file not found.");
                        return false;
                    }


                }
                catch (Exception e)
                {
                    // Any failure while reading or decrypting counts as not authorized; the
                    // exception is traced and not passed to the caller.
                    Trace.WriteLine("Error validating license file: " + e.Message);

                    return false;
                }

                return true;
            }

            // Authorize the current user 
            //  Throws exceptions if there are issues creating license key,  or storing the license file.
            public bool Authorize(IWin32Window owner)
            {
                HardwareIdentifier hardwareId = null;

                try
                {
                    // The drive dialog is shown for the root of the common application data path;
                    // a null result means the user cancelled, and nothing else changes.
                    hardwareId = DriveInformationForm.Show(owner, Path.GetPathRoot(Application.CommonAppDataPath));
                    if (hardwareId == null) return false;   // cancel is pressed

                    // The key from the authorization dialog replaces any cached key, even when the
                    // dialog returns null.
                    _licenseKey = AuthorizationForm.Show(
                                    owner,
                                    hardwareId,
                                    _softwareId,
                                    _licenseFilename,
                                    new RijndaelEncryption(_encryptionKey));



                }
                catch (LicenseKeyException keyException)
                {
                    // Unlike IsAuthorized, failures here are traced and then passed on to the
                    // caller.
                    Trace.WriteLine("Invalid license key: " + keyException.Message);
                    throw keyException;// store the old exception.
                }
                catch (IOException ioException)
                {
                    Trace.WriteLine("Error writing the license file: " + ioException.Message);
                    throw ioException;
                }
                catch (Exception exception)
                {
                    Trace.WriteLine("Error authorizing the license: " + exception.Message);
                    throw exception;
                }


                // A null key means the dialog produced no license, reported as false rather than
                // as an exception.
                if (_licenseKey == null)
                    return false;

                return true;
            }

            // check a specific license option (for advanced functions)
            public bool IsOptionAvailable(int optionNumber)
            {
                if (_licenseKey == null)
                    return false;  // not authorized.. this can't be

                // optionNumber is passed straight to the key's Options indexer.
                return _licenseKey.Options[optionNumber];
            }

            #region iLicTransferSupported Members

            // these functions are not use for EVRETIA.. they probably shoudl be elsewhere
            public void TransferLicIn(string directoryName)
            {
                throw new NotImplementedException();
            }

            public void TransferLicOut(string directoryName)
            {
                throw new NotImplementedException();
            }

            public void RegisterLicTransfer(string directoryName)
            {
                throw new NotImplementedException();
            }

            #endregion

            private void HelpButton_Click()
            {

            }
        }


        /// <summary>
        /// Used when the application runs without licensing: every check and authorization
        /// succeeds, and the transfer calls do nothing.
        /// </summary>
        public class NullLicense : ILicense
        {
            public void Dispose() { }

            public bool IsAuthorized()
            {
                return true;
            }

            public bool Authorize(IWin32Window owner)
            {
                return true;
            }

            // the password is good for all options when the app is non-licensed.
            public bool IsOptionAvailable(int optionNumber)
            {
                return true;
            }

            #region iLicTransferSupported Members

            // these functions are not use for EVRETIA.. they probably shoudl be elsewhere
            public void TransferLicOut(string directoryName)
            {
            }

            public void TransferLicIn(string directoryName)
            {
            }

            public void RegisterLicTransfer(string directoryName)
            {
            }

            #endregion
        }
    }
