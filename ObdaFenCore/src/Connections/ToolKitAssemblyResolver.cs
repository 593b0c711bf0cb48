/*
 * Locates a requested assembly by its simple name as a DLL in one of two install folders under
 * Program Files and loads it. The main folder is tried first. The preliminary folder is tried only
 * when the main folder does not exist at all. The caller gets the loaded assembly and true, or
 * null and false.
 */
using System;
using System.IO;
using System.Reflection;

namespace ObdaFen.Core.Connections
{
    public abstract class ToolKitAssemblyResolver
    {
        /// <summary>
        /// On a 64-bit OS this uses the 32-bit (x86) Program Files folder. The trailing backslash
        /// lets file names be appended directly.
        /// </summary>
        private static string ToolKitProgramFilesFolder
        {
            get
            {
                return Environment.GetFolderPath(
                    (Environment.Is64BitOperatingSystem
                        ? Environment.SpecialFolder.ProgramFilesX86
                        : Environment.SpecialFolder.ProgramFiles)) + @"\Obtanix\ToolKit\";
            }
        }

        private static string ToolKitPreliminaryProgramFilesFolder
        {
            get
            {
                return Environment.GetFolderPath(
                    (Environment.Is64BitOperatingSystem
                        ? Environment.SpecialFolder.ProgramFilesX86
                        : Environment.SpecialFolder.ProgramFiles)) + @"\Obtanix\ToolKit Preliminary\";
            }
        }

        /// <summary>
        /// Only the simple name matters. The file found is loaded whatever its version, culture or
        /// key.
        /// </summary>
        public static bool ToolKitAssemblyResolve(ResolveEventArgs args, out Assembly assembly)
        {
            if (Directory.Exists(ToolKitProgramFilesFolder))
            {
                var name = new AssemblyName(args.Name);
                var strFilePath = ToolKitProgramFilesFolder + name.Name + ".dll";

                if (File.Exists(strFilePath))
                {
                    assembly = Assembly.LoadFrom(strFilePath);
                    return true;
                }
            }
            else if (Directory.Exists(ToolKitPreliminaryProgramFilesFolder))
            {
                var name = new AssemblyName(args.Name);
                var strFilePath = ToolKitPreliminaryProgramFilesFolder + name.Name + ".dll";

                if (File.Exists(strFilePath))
                {
                    assembly = Assembly.LoadFrom(strFilePath);
                    return true;
                }
            }

            // Reached when neither folder exists or the chosen folder lacks the DLL.
            assembly = null;
            return false;
        }
    }
}
