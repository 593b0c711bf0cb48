/*
 * Static helpers for finding WPF visual children, computing greatest common divisors, and parsing
 * decimal and 0x-prefixed hex text into int or byte. The software checks read HKEY_LOCAL_MACHINE.
 * One scans the uninstall entries into InstalledSoftware records, which a MATLAB name search then
 * filters; the others test for fixed keys.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using System;
using System.Globalization;
using ObdaFen.Core.Messages;

namespace ObdaFen.Core.Utility
{
    public static class Utility
    {
        /// <summary>
        /// Depth-first search in pre-order: each child is tested and, if it does not match,
        /// searched in full before the next sibling. Matches use is, so subclasses of ChildItem
        /// count.
        /// </summary>
        public static ChildItem FindVisualChild<ChildItem>(DependencyObject obj)
            where ChildItem : DependencyObject
        {
            if (obj == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is ChildItem)
                    return (ChildItem)child;
                else
                {
                    ChildItem childOfChild = FindVisualChild<ChildItem>(child);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Euclid's method by repeated subtraction. For 12 and 18, b becomes 6, then a becomes 6,
        /// then b becomes 0, giving 6. A zero a returns b, and a zero b returns a.
        /// </summary>
        public static int GreatestCommonDenominator(int a, int b)
        {
            if (a == 0)
            {
                return b;
            }
            else
            {
                while (b != 0)
                {
                    if (a > b)
                    {
                        a = a - b;
                    }
                    else
                    {
                        b = b - a;
                    }
                }
                return a;
            }
        }

        /// <summary>
        /// Folds the pairwise version over the list: 12 and 18 give 6, then 6 and 30 give 6. A null
        /// or empty list, or any non-positive value, returns false with gcd set to 1.
        /// </summary>
        public static bool GreatestCommonDenominator(List<int> values, out int gcd)
        {
            if (values != null && values.Count > 0 && values.FindAll(val => val <= 0).Count == 0)
            {
                gcd = values.First();
                for (int i = 1; i < values.Count; i++)
                {
                    gcd = GreatestCommonDenominator(gcd, values[i]);
                }
                return true;
            }
            else
            {
                gcd = 1;         
                return false;
            }
        }

        /// <summary>
        /// Accepts hex with or without a 0x prefix in any case. Parsing into uint and then casting
        /// lets eight-digit values wrap, so FFFFFFFF yields -1 in an unchecked context.
        /// </summary>
        public static bool ConvertToDecimal(string hexNumber, out int result)
        {
            result = 0;
            hexNumber = hexNumber.ToUpper();
            if (hexNumber.StartsWith("0X"))
            {
                hexNumber = hexNumber.Replace("0X", "").Trim();
            }
            uint value;
            if (uint.TryParse(hexNumber, System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out value))
            {
                result = (int)value;
                return true;
            }
            return false;
        }

        public static bool TryConvert(string number, out int result)
        {
            if (!string.IsNullOrWhiteSpace(number))
            {
                // A 0x prefix is parsed as hex straight into int, so 0xFFFFFFFF gives -1. If that
                // fails, the whole text is tried as decimal, which a prefixed string cannot pass.
                if (number.ToLower().StartsWith("0x") && int.TryParse(number.Remove(0, 2), System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result))
                {
                    return true;
                }
                if (int.TryParse(number, out result))
                {
                    return true;
                }
            }
            // Also reached after both parses fail, so result is 0 on every false return.
            result = 0;
            return false;
        }

        /// <summary>
        /// Parsed as decimal unless prefixed with 0x, in which case as hex. Either way the value
        /// must fit 0 to 255, so 0xFF gives 255 and 256 fails.
        /// </summary>
        public static bool ConvertToByte(string number, out byte result)
        {
            result = 0;
            NumberStyles style = System.Globalization.NumberStyles.Integer;
            number = number.ToUpper();
            if (number.StartsWith("0X"))
            {
                number = number.Replace("0X", "").Trim();
                style = System.Globalization.NumberStyles.HexNumber;
            }
            if (byte.TryParse(number, style, CultureInfo.CurrentCulture, out result))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when Software\procSubKey and its appSubKey both exist under the local machine
        /// hive. The keys are opened only to test that they exist, and they are closed before
        /// returning.
        /// </summary>
        public static bool ApplicationExists(string procSubKey, string appSubKey)
        {
            RegistryKey procKey = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey(procSubKey);
            RegistryKey appKey = procKey != null ? procKey.OpenSubKey(appSubKey) : null;

            bool result = procKey != null && appKey != null;

            if (procKey != null)
                procKey.Close();
            if (appKey != null)
                appKey.Close();

            return result;
        }

        /// <summary>
        /// Enumerates each subkey of the Windows uninstall key and keeps entries whose DisplayName
        /// is a string, pairing it with DisplayVersion and InstallLocation, which may be null.
        /// Errors on one entry are swallowed, so the rest are still read.
        /// </summary>
        public static List<InstalledSoftware> GetInstalledSoftware()
        {
            List<InstalledSoftware> installedSoftware = new List<InstalledSoftware>();
            string uninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey localMachine = Registry.LocalMachine.OpenSubKey(uninstallKeyPath);
            try
            {
                string[] subKeyNames = localMachine.GetSubKeyNames();
                foreach (string subKeyName in subKeyNames)
                {
                    try
                    {
                        RegistryKey subKey = localMachine.OpenSubKey(subKeyName);
                        if (subKey.GetValue("DisplayName") != null && subKey.GetValue("DisplayName") is string)
                        {
                            installedSoftware.Add(new InstalledSoftware(subKey.GetValue("DisplayName") as string, subKey.GetValue("DisplayVersion") as string, subKey.GetValue("InstallLocation") as string));
                        }
                        subKey.Close();
                    }
                    catch
                    { }
                }
            }
            finally
            {
                if (localMachine != null)
                    localMachine.Dispose();
            }
            return installedSoftware;
        }

        public static bool IsMATLABInstalled(out List<InstalledSoftware> matlab)
        {
            List<InstalledSoftware> installedSoftware = GetInstalledSoftware();
            matlab = new List<InstalledSoftware>();
            foreach (InstalledSoftware installed in installedSoftware)
            {
                // Case-insensitive substring match on the display name, so any entry containing
                // the word counts and all matches are returned.
                if (installed.Name != null && installed.Name.ToUpper().Contains("MATLAB"))
                {
                    matlab.Add(installed);
                }
            }
            return matlab.Count > 0;
        }

        public static bool IsMATLABInstalled()
        {
            List<InstalledSoftware> matlab;
            return IsMATLABInstalled(out matlab);
        }

        public static bool IsMotoSimServerInstalled(out InstalledSoftware msserver)
        {
            // If the key or its path value is missing, msserver keeps this parameterless instance
            // and the result rests on its Name.
            msserver = new InstalledSoftware();
            RegistryKey serverKey = Registry.LocalMachine.OpenSubKey(@"Software\Obtanix\MotoSim Server");
            if (serverKey != null && serverKey.GetValue("MotoSimServerPath") != null)
            {
                string name = "MotoSim Server";
                string location = serverKey.GetValue("MotoSimServerPath") as string;
                string version = serverKey.GetValue("MotoSimServerVersion") as string;
                msserver = new InstalledSoftware(name, version, location);

                serverKey.Close();
            }
            return msserver.Name != null;
        }

        public static bool IsMotoSimServerInstalled()
        {
            InstalledSoftware msServer;
            return IsMotoSimServerInstalled(out msServer);
        }
    }
}
