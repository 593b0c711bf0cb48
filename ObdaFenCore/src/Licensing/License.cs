using ObdaFen.Common;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace ObdaFen.Core.Licensing
{
    /// <summary>
    /// Static helpers for a license file of ten lines. Each line is one "TAG = value" text,
    /// encrypted with the fixed passphrase and Base64-encoded. ValidateLicenseFile reads the lines
    /// in a fixed order and LockLicenseFile writes them in the same order.
    /// </summary>
    public abstract class License
    {
        /// <summary>
        /// Secret key that's used to encrypt the str
        /// </summary>
        private const string MOTOSIM_PASSPHRASE = "<LICENSE_PASSPHRASE>";

        /// <summary>
        /// The key a free license has
        /// </summary>
        public const string MOTOSIM_NODE_FREE_LICENSE_KEY = "<FREE_LICENSE_KEY>";

        /// <summary>
        /// Validate license file with the given path
        /// </summary>
        /// <param name="licenseFilePath">Path to the license file</param>
        /// <param name="errorStr">Error string if occurred</param>
        /// <param name="licenseInfo">An object grabs license info from the license file</param>
        public static bool ValidateLicenseFile(string licenseFilePath, out string errorStr, out LicenseInfo licenseInfo)
        {
            // default the output parameter to null
            errorStr = null;

            // args
            bool locked = false;
            string lockedTs = null;
            string licensedTo = null;
            string machineName = null;
            string company = null;
            DateTime? start_date = null;
            DateTime? end_date = null;
            bool simulationAllowed = false;
            bool xcpOnCanLoggingAllowed = false;
            bool xcpOnTcpIpLoggingAllowed = false;
            bool j1939OnCanLoggingAllowed = false;

            licenseInfo = null;

            if (!File.Exists(licenseFilePath))
            {
                errorStr = "Invalid license file path!";
                return false;
            }

            // This checks format only: ten decryptable, parseable lines. It does not compare the
            // dates with today or the machine name with this computer.
            try
            {
                using (StreamReader sr = new StreamReader(licenseFilePath))
                {
                    // the first line defines if the license is locked
                    // a line with "This license was locked on <TIMESTAMP>"
                    // means the license file is locked
                    string lineTxt;
                    // Reaching end of file makes ReadLine return null, which throws inside
                    // DecryptString rather than returning false. The catch below then reports the
                    // framework message, not one of the CODE texts.
                    if (!DecryptString(MOTOSIM_PASSPHRASE, sr.ReadLine(), out lockedTs))
                    {
                        throw new Exception("Invalid license file format! CODE -1");
                    }
                    if (!string.IsNullOrWhiteSpace(lockedTs))
                    {
                        // Any decrypted first line without this prefix counts as unlocked. The
                        // whole line, timestamp included, is kept in lockedTs and passed to
                        // LicenseInfo.
                        locked = lockedTs.StartsWith("This license was locked on");
                    }

                    if (!DecryptString(MOTOSIM_PASSPHRASE, sr.ReadLine(), out licensedTo))
                    {
                        throw new Exception("Invalid license file format! Code 0");
                    }
                    // Replace strips the tag wherever it occurs, not only at the start, so a value
                    // that contains the tag text loses it as well.
                    licensedTo = licensedTo.Replace("LICENSED TO = ", string.Empty);

                    // read machine name
                    if (!DecryptString(MOTOSIM_PASSPHRASE, sr.ReadLine(), out machineName))
                    {
                        throw new Exception("Invalid license file format! CODE 1");
                    }
                    machineName = machineName.Replace("MACHINE NAME = ", string.Empty);

                    // read company
                    if (!DecryptString(MOTOSIM_PASSPHRASE, sr.ReadLine(), out company))
                    {
                        throw new Exception("Invalid license file format! CODE 2");
                    }
                    company = company.Replace("COMPANY = ", string.Empty);

                    // read license start date
                    if (!DecryptString(MOTOSIM_PASSPHRASE, sr.ReadLine(), out lineTxt))
                    {
                        throw new Exception("Invalid license file format! CODE 3");
                    }
                    // the string is in following format:
                    // FROM=mm,dd,yyyy
                    var dateElements = lineTxt.Replace("FROM = ", string.Empty).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    // The prefix removed is "FROM = " with spaces, as LockLicenseFile writes it.
                    // The fields are month, day, year. RemoveEmptyEntries drops empty fields, so a
                    // doubled comma still counts as one separator.
                    if (dateElements == null || dateElements.Length != 3)
                    {
                        throw new Exception("Invalid license file format! CODE 3");
                    }
                    else
                    {
                        // extract date info
                        int month, day, year;
                        if (!int.TryParse(dateElements[0], out month) || !int.TryParse(dateElements[1], out day) || !int.TryParse(dateElements[2], out year))
                        {
                            throw new Exception("Invalid license file format! CODE 3");
                        }
                        // An out-of-range month or day (for example 13, or day 31 in a 30-day
                        // month) throws ArgumentOutOfRangeException. The catch reports its
                        // message, not "CODE 3".
                        start_date = new DateTime(year, month, day);
                    }

                    // read license end date
                    if (!DecryptString(MOTOSIM_PASSPHRASE, sr.ReadLine(), out lineTxt))
                    {
                        throw new Exception("Invalid license file format! CODE 4");
                    }
                    // the string is in following format:
                    // TO=mm,dd,yyyy
                    dateElements = lineTxt.Replace("TO = ", string.Empty).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (dateElements == null || dateElements.Length != 3)
                    {
                        throw new Exception("Invalid license file format! CODE 4");
                    }
                    else
                    {
                        // extract date info
                        int month, day, year;
                        if (!int.TryParse(dateElements[0], out month) || !int.TryParse(dateElements[1], out day) || !int.TryParse(dateElements[2], out year))
                        {
                            throw new Exception("Invalid license file format! CODE 4");
                        }
                        end_date = new DateTime(year, month, day);
                    }

                    // license start and end date are good

                    // read license data

                    // read the "SIMULATION" status
                    if (!DecryptString(MOTOSIM_PASSPHRASE, sr.ReadLine(), out lineTxt))
                    {
                        throw new Exception("Invalid license file format! CODE 5");
                    }
                    // bool.TryParse ignores case, so it accepts the "True"/"False" text that
                    // string.Format writes for a bool.
                    if (!bool.TryParse(lineTxt.Replace("SIMULATION = ", string.Empty), out simulationAllowed))
                    {
                        throw new Exception("Invalid license file format! CODE 5");
                    }

                    // read the "XCPONCANLOGGING" status
                    if (!DecryptString(MOTOSIM_PASSPHRASE, sr.ReadLine(), out lineTxt))
                    {
                        throw new Exception("Invalid license file format! CODE 6");
                    }
                    if (!bool.TryParse(lineTxt.Replace("XCPONCANLOGGING = ", string.Empty), out xcpOnCanLoggingAllowed))
                    {
                        throw new Exception("Invalid license file format! CODE 6");
                    }

                    // read the "XCPONTCPIPLOGGING" status
                    if (!DecryptString(MOTOSIM_PASSPHRASE, sr.ReadLine(), out lineTxt))
                    {
                        throw new Exception("Invalid license file format! CODE 7");
                    }
                    if (!bool.TryParse(lineTxt.Replace("XCPONTCPIPLOGGING = ", string.Empty), out xcpOnTcpIpLoggingAllowed))
                    {
                        throw new Exception("Invalid license file format! CODE 7");
                    }

                    // read the "J1939ONCANLOGGING" status
                    if (!DecryptString(MOTOSIM_PASSPHRASE, sr.ReadLine(), out lineTxt))
                    {
                        throw new Exception("Invalid license file format! CODE 8");
                    }
                    if (!bool.TryParse(lineTxt.Replace("J1939ONCANLOGGING = ", string.Empty), out j1939OnCanLoggingAllowed))
                    {
                        throw new Exception("Invalid license file format! CODE 8");
                    }
                }

                // licenseInfo is only set once all ten lines have parsed, and only after the
                // reader has been disposed.
                licenseInfo = new LicenseInfo(licenseFilePath, licensedTo, machineName, company, start_date, end_date, locked, lockedTs, simulationAllowed, xcpOnCanLoggingAllowed, xcpOnTcpIpLoggingAllowed, j1939OnCanLoggingAllowed);

                return true;
            }
            catch (Exception ex)
            {
                // errorStr holds either a CODE text or a framework message, such as one from date
                // construction or Base64 decoding.
                errorStr = ex.Message;
                licenseInfo = null;
                return false;
            }
        }

        /// <summary>
        /// Lock the given license file
        /// </summary>
        /// <param name="license">LicenseInfo object</param>
        public static bool LockLicenseFile(LicenseInfo license)
        {
            try
            {
                string encryptedStr;

                // File.Create truncates the existing license before any line is encrypted. If a
                // later step throws, the file on disk no longer holds the old content.
                StreamWriter sw = new StreamWriter(File.Create(license.LicenseFile));

                // create timestamp that represents when the license is locked
                string timestamp = string.Format("This license was locked on {0}", DateTime.Now.ToString());

                string ltTag = string.Format("LICENSED TO = {0}", license.LicensedTo);
                string companyTag = string.Format("COMPANY = {0}", license.Company);
                string machineTag = string.Format("MACHINE NAME = {0}", license.MachineName);
                // StartDate and EndDate must have values; .Value on null throws and the method
                // returns false. Month comes first to match the reader's month, day, year order.
                string fromTag = string.Format("FROM = {0},{1},{2}", license.StartDate.Value.Month, license.StartDate.Value.Day, license.StartDate.Value.Year);
                string toTag = string.Format("TO = {0},{1},{2}", license.EndDate.Value.Month, license.EndDate.Value.Day, license.EndDate.Value.Year);
                string simTag = string.Format("SIMULATION = {0}", license.SimulationAllowed);
                string xcpCanTag = string.Format("XCPONCANLOGGING = {0}", license.XCPOnCANLoggingAllowed);
                string xcpTcpTag = string.Format("XCPONTCPIPLOGGING = {0}", license.XCPOnTcpIpLoggingAllowed);
                string j1939CanTag = string.Format("J1939ONCANLOGGING = {0}", license.J1939OnCANLoggingAllowed);

                // The reader only tests the prefix of this first line, so the culture-dependent
                // format of DateTime.Now does not matter. The write order below (locked, licensed
                // to, machine, company, from, to, then the four flags) must stay in step with
                // ValidateLicenseFile.
                if (EncryptString(MOTOSIM_PASSPHRASE, timestamp, out encryptedStr))
                {
                    sw.WriteLine(encryptedStr);
                }
                else
                {
                    throw new Exception("Error occurred encrypting \"LOCKED\" tag.");
                }

                if (EncryptString(MOTOSIM_PASSPHRASE, ltTag, out encryptedStr))
                {
                    sw.WriteLine(encryptedStr);
                }
                else
                {
                    throw new Exception("Error occurred encrypting \"LICENSED TO\" tag.");
                }

                if (EncryptString(MOTOSIM_PASSPHRASE, machineTag, out encryptedStr))
                {
                    sw.WriteLine(encryptedStr);
                }
                else
                {
                    throw new Exception("Error occurred encrypting \"MACHINE NAME\" tag.");
                }

                if (EncryptString(MOTOSIM_PASSPHRASE, companyTag, out encryptedStr))
                {
                    sw.WriteLine(encryptedStr);
                }
                else
                {
                    throw new Exception("Error occurred encrypting \"COMPANY\" tag.");
                }

                if (EncryptString(MOTOSIM_PASSPHRASE, fromTag, out encryptedStr))
                {
                    sw.WriteLine(encryptedStr);
                }
                else
                {
                    throw new Exception("Error occurred encrypting \"FROM DATE\" tag.");
                }

                if (EncryptString(MOTOSIM_PASSPHRASE, toTag, out encryptedStr))
                {
                    sw.WriteLine(encryptedStr);
                }
                else
                {
                    throw new Exception("Error occurred encrypting \"TO DATE\" tag.");
                }

                if (EncryptString(MOTOSIM_PASSPHRASE, simTag, out encryptedStr))
                {
                    sw.WriteLine(encryptedStr);
                }
                else
                {
                    throw new Exception("Error occurred encrypting \"SIMULATION\" tag.");
                }

                if (EncryptString(MOTOSIM_PASSPHRASE, xcpCanTag, out encryptedStr))
                {
                    sw.WriteLine(encryptedStr);
                }
                else
                {
                    throw new Exception("Error occurred encrypting \"XCPONCANLOGGING\" tag.");
                }

                if (EncryptString(MOTOSIM_PASSPHRASE, xcpTcpTag, out encryptedStr))
                {
                    sw.WriteLine(encryptedStr);
                }
                else
                {
                    throw new Exception("Error occurred encrypting \"XCPONTCPIPLOGGING\" tag.");
                }

                if (EncryptString(MOTOSIM_PASSPHRASE, j1939CanTag, out encryptedStr))
                {
                    sw.WriteLine(encryptedStr);
                }
                else
                {
                    throw new Exception("Error occurred encrypting \"J1939ONCANLOGGING\" tag.");
                }

                // The writer buffers output; Close flushes it to disk.
                sw.Close();

                return true;
            }
            catch (Exception ex)
            {
                // On failure the reason only goes to the trace listeners; callers see just false.
                System.Diagnostics.Trace.TraceError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Get disk serial number
        /// </summary>
        /// <returns></returns>
        public static string GetDiskSerialNumber()
        {
            try
            {
                string diskSerialNumber = string.Empty;
                ManagementClass managementClass = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    // Only the first disk returned is used. A null SerialNumber makes ToString
                    // throw, which lands in the catch and yields an empty string. With no disks
                    // the result is also empty.
                    diskSerialNumber = managementObject.GetPropertyValue("SerialNumber").ToString().Trim();
                    break;
                }
                return diskSerialNumber;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Encrypt a string with the given passphrase
        /// </summary>
        /// <param name="passphrase">The passphrase</param>
        /// <param name="stringToEncrypt">The str that will be encrypted</param>
        /// <param name="encryptedString">The encrypted str</param>
        /// <returns></returns>
        public static bool EncryptString(string passphrase, string stringToEncrypt, out string encryptedString)
        {
            encryptedString = null;

            byte[] encrypted;
            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // which is a valid length for the TripleDES encoder we use below

            UTF8Encoding utf8 = new UTF8Encoding();
            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();
            // The same passphrase always hashes to the same 16 bytes. Encrypt and decrypt must
            // therefore use the same passphrase, mode and padding to round-trip.
            byte[] tdesKey = hashProvider.ComputeHash(utf8.GetBytes(passphrase));

            // Step 2. Create a new TripleDESCryptoServiceProvider object
            TripleDESCryptoServiceProvider tdesAlgorithm = new TripleDESCryptoServiceProvider();

            // Step 3. Setup the encoder
            tdesAlgorithm.Key = tdesKey;
            // ECB takes no IV, so the Base64 text is all that needs storing per line.
            tdesAlgorithm.Mode = CipherMode.ECB;
            tdesAlgorithm.Padding = PaddingMode.PKCS7;

            // Step 4. Convert the input str to a byte[]
            byte[] buffer = utf8.GetBytes(stringToEncrypt);

            // Step 5. Attempt to encrypt the str
            try
            {
                // A null stringToEncrypt has already thrown from GetBytes above, so it is not
                // turned into a false result.
                ICryptoTransform encryptor = tdesAlgorithm.CreateEncryptor();
                // PKCS7 pads to whole 8-byte blocks. For example "SIMULATION = True" is 17 bytes,
                // giving 24 bytes of ciphertext and 32 Base64 characters.
                encrypted = encryptor.TransformFinalBlock(buffer, 0, buffer.Length);

                encryptedString = Convert.ToBase64String(encrypted);
            }
            catch
            {
                // Any encryption failure gives a null string and a false result.
                encryptedString = null;
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                tdesAlgorithm.Clear();
                hashProvider.Clear();
            }

            // Success is signalled only by a non-null result; an empty input still encrypts to one
            // full padding block.
            return (encryptedString != null);
        }

        /// <summary>
        /// Decrypt a string that's been encrypted using TripleDES algorithm
        /// </summary>
        /// <param name="passphrase">The passphrase used on the original string</param>
        /// <param name="stringToDecrypt">The encrypted str</param>
        /// <param name="decryptedString">The decrypted str</param>
        /// <returns></returns>
        public static bool DecryptString(string passphrase, string stringToDecrypt, out string decryptedString)
        {
            decryptedString = null;

            byte[] decrypted;
            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // which is a valid length for the TripleDES encoder we use below

            UTF8Encoding utf8 = new UTF8Encoding();
            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();
            byte[] tdesKey = hashProvider.ComputeHash(utf8.GetBytes(passphrase));

            // Step 2. Create a new TripleDESCryptoServiceProvider object
            TripleDESCryptoServiceProvider tdesAlgorithm = new TripleDESCryptoServiceProvider();

            // Step 3. Setup the decoder
            tdesAlgorithm.Key = tdesKey;
            tdesAlgorithm.Mode = CipherMode.ECB;
            tdesAlgorithm.Padding = PaddingMode.PKCS7;

            // Step 4. Convert the input string to a byte[]
            byte[] buffer = Convert.FromBase64String(stringToDecrypt);

            // Step 5. Attempt to decrypt the string
            try
            {
                // Only failures from here on turn into a false result. A null input (no more lines
                // in the file) or a non-Base64 input has already thrown from FromBase64String
                // above, so that exception reaches the caller instead.
                ICryptoTransform decryptor = tdesAlgorithm.CreateDecryptor();
                decrypted = decryptor.TransformFinalBlock(buffer, 0, buffer.Length);

                // A wrong key usually fails the padding check and is caught below. It can
                // occasionally pass and yield meaningless text, which the callers' tag and parse
                // checks then meet.
                decryptedString = utf8.GetString(decrypted);
            }
            catch
            {
                // Crypto and decoding failures inside the try give null and a false result.
                decryptedString = null;
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                tdesAlgorithm.Clear();
                hashProvider.Clear();
            }

            return (decryptedString != null);
        }
    }
}
