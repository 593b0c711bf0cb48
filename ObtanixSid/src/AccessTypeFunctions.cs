/*
 * Turns access-type text from SID XML, and enum values stored by older builds, into the current
 * AccessType plus a separate hidden flag. The deprecated "Hidden…" names become their plain access
 * type with the hidden flag set. GetAccessType picks which enum type older serialized data should
 * be read as, based on the build number in a "Sid" assembly name. Callers that get
 * LegacyAccessType then use FixLegacyAccessType to reach the current enum.
 */
using System.Text.RegularExpressions;
using System.Xml;

namespace Obtanix.Sid
{
    using System;
    using System.Diagnostics;

    public static class AccessTypeFunctions
    {
        public static AccessType Parse(XmlNode accessAttribute, string context, out bool accessHidden)
        {
            try
            {
                // Comparison is exact and case-sensitive, both in the switch and in Enum.Parse
                // below, so "readonly" does not match "ReadOnly" and falls to the catch.
                switch (accessAttribute.Value)
                {
                    //this process will insure services that are specified with the depricated "hidden" value will be marked as hidden.
                    case "HiddenWrite":
                        accessHidden = true;
                        return AccessType.ReadWrite;
                    case "HiddenRead":
                        accessHidden = true;
                        return AccessType.ReadOnly;
                    case "DeviceOnlyHiddenWrite":
                        accessHidden = true;
                        return AccessType.DeviceOnlyWrite;
                    // "ProgramOnlyWrite" has no member of its own and is read as ordinary
                    // ReadWrite, not hidden.
                    case "ProgramOnlyWrite":
                        {
                            accessHidden = false;
                        return AccessType.ReadWrite;
                        }
                    default:
                        accessHidden = false;  // Default to not hidden
                        // An unknown or empty name makes Enum.Parse throw ArgumentException, which
                        // the catch handles.
                        return (AccessType)Enum.Parse(typeof(AccessType), accessAttribute.Value);
                }
                }
            catch (ArgumentException)
            {
                // A bad value is logged and the item still loads, as visible ReadOnly.
                Trace.WriteLine(String.Format("Unsupported Access type ({0}) in {1} in SID file.", accessAttribute.Value, context), "SID Parser");
                accessHidden = false; // Default to not hidden
                return AccessType.ReadOnly;
            }
        }

        internal static AccessType FixLegacyAccessType(LegacyAccessType legacyAccess, out bool accessHidden)
        {
            switch (legacyAccess)
            {
                case LegacyAccessType.HiddenRead:
                    accessHidden = true;
                    return AccessType.ReadOnly;
                case LegacyAccessType.HiddenWrite:
                    accessHidden = true;
                    return AccessType.ReadWrite;
                case LegacyAccessType.DeviceOnlyHiddenWrite:
                    accessHidden = true;
                    return AccessType.DeviceOnlyWrite;
                case LegacyAccessType.ReadOnly:
                    accessHidden = false;
                    return AccessType.ReadOnly;
                case LegacyAccessType.ReadWrite:
                    accessHidden = false;
                    return AccessType.ReadWrite;
                case LegacyAccessType.DeviceOnlyWrite:
                    accessHidden = false;
                    return AccessType.DeviceOnlyWrite;
            }

            // Reached only for a value outside the six named members, for example an out-of-range
            // integer cast to the enum.
            throw new FormatException(String.Format("Unexpected access type: {0}", legacyAccess));
        }

        public static Type GetAccessType(string assemblyName)
        {
            var match = Regex.Match(assemblyName, "^Sid,\\sVersion=\\d+\\.\\d+\\.(\\d+)\\.");

            // int.Parse throws OverflowException if the captured digits exceed int range.
            if (match.Success && (int.Parse(match.Groups[1].Value) <= 191))
            {
                return typeof(LegacyAccessType);
            }

            return typeof(AccessType);
        }
    }
}
