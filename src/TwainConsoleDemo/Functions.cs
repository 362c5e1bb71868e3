using System;
using System.IO;

namespace TwainConsoleDemo
{
    /// <summary>
    /// Shared helpers: the profile folder (ScanOptions.ini, Scanners.ini, ScanStatus.ini), the
    /// folder for scanned pages, the TWAIN 2 check, and the reports to the log and ScanStatus.ini.
    /// </summary>
    public static class Functions
    {
        private const string ProgramFolder = "TSScanEngine_v3";

        public static string profilelocation(string name)
        {
            return Folder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) + name;
        }

        public static string tempfile(string name)
        {
            return Folder(Path.GetTempPath()) + name;
        }

        private static string Folder(string parent)
        {
            string folder = Path.Combine(parent, ProgramFolder);
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The TWAIN 2 data source manager installs as TWAINDSM.dll in the Windows folder, and as
        /// libtwaindsm.so on Linux.
        /// </summary>
        public static bool DSM()
        {
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            return (windows.Length > 0 && File.Exists(Path.Combine(windows, "TWAINDSM.dll")))
                || File.Exists("/usr/local/lib/libtwaindsm.so");
        }

        /// <summary>
        /// Records a setting that the device refused.
        /// </summary>
        public static void log(string message, string action, string product, string value)
        {
            DaldeRex.TWLog.Instance.Debug(action + " (" + value + ") refused by " + product + ": " + message, DaldeRex.LogLevel.ERROR, true);
        }

        /// <summary>
        /// The calling side polls ScanStatus.ini [status] progress while pages come in.
        /// </summary>
        public static void ScanningUpdate(string progress)
        {
            new DaldeRex.IniFile(profilelocation("ScanStatus.ini")).IniWriteValue("status", "progress", progress);
        }
    }
}
