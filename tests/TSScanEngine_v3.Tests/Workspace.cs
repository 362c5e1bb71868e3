/*
 * Gives each test its own fresh folders under the system temp path, and either runs the built
 * TSScanEngine_v3.exe under mono against them or points this test process at them. A Workspace is
 * built first, and scanners and options are written into it as files. Run or UseInProcess then
 * passes the folder paths through environment variables, and tests read results back through the
 * Status and Scanners ini files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using DaldeRex;
using ImageMagick;
using Xunit;

// Runs change the process's environment, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TSScanEngine_v3.Tests
{
    /// <summary>
    /// A test's own profile folder (XDG_CONFIG_HOME), image folder (TMPDIR) and scanners
    /// (TWAIN_DEVICES), and runs of the built program on them.
    /// </summary>
    internal class Workspace
    {
        /// <summary>
        /// Found once by walking up from the output folder, and shared by every Workspace.
        /// </summary>
        private static readonly string SamplePages = FindSamplePages();
        private readonly string config, temp;
        /// <summary>
        /// Public so that tests can inspect or delete a scanner folder directly, as one test does
        /// to leave no scanners.
        /// </summary>
        public readonly string Devices;

        /// <summary>Native libraries load as the program loads them: see DeviceManager's static constructor.</summary>
        static Workspace()
        {
            RuntimeHelpers.RunClassConstructor(typeof(Vintasoft.Twain.DeviceManager).TypeHandle);
        }

        public Workspace()
        {
            // A GUID in "N" format (32 hex digits, no hyphens) gives each workspace a distinct
            // root, so tests never share ini files or scanner folders.
            string root = Path.Combine(Path.GetTempPath(), "tsscan-" + Guid.NewGuid().ToString("N"));
            config = Path.Combine(root, "config");
            temp = Path.Combine(root, "temp");
            Devices = Path.Combine(root, "devices");
            // Profile is created rather than just config, so ini files can be written straight
            // into it. Images is not created here.
            Directory.CreateDirectory(Profile);
            Directory.CreateDirectory(temp);
            Directory.CreateDirectory(Devices);
        }

        public string Profile { get { return Path.Combine(config, "TSScanEngine_v3"); } }
        public string Images { get { return Path.Combine(temp, "TSScanEngine_v3"); } }
        /// <summary>
        /// Each access builds a new IniFile over the same path, and nothing is held between calls.
        /// </summary>
        public IniFile Status { get { return new IniFile(Path.Combine(Profile, "ScanStatus.ini")); } }
        public IniFile Scanners { get { return new IniFile(Path.Combine(Profile, "Scanners.ini")); } }

        /// <summary>A scanner whose pages are "page" (a sample page with text) or "blank".</summary>
        public string Scanner(string name, string deviceTxt, params string[] pages)
        {
            // The folder name is the scanner name the program lists. device.txt holds its
            // key=value settings, such as pagesizes or resolutions.
            string folder = Path.Combine(Devices, name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "device.txt"), deviceTxt);
            for (int i = 0; i < pages.Length; i++)
            {
                string page = Path.Combine(folder, "page" + i + ".png");
                // A "blank" page is a 425 by 550 all-white PNG. Any other value copies a sample
                // page, alternating page1.png and page2.png by index: 0 gives page1, 1 gives
                // page2, 2 gives page1 again.
                if (pages[i] == "blank")
                    new MagickImage(MagickColors.White, 425, 550).Write(page, MagickFormat.Png);
                else
                    File.Copy(Path.Combine(SamplePages, "page" + (i % 2 + 1) + ".png"), page);
            }
            return name;
        }

        public void ScanOptions(string lines)
        {
            // Replaces any earlier ScanOptions.ini in full, and the trailing newline ends the last
            // line.
            File.WriteAllText(Path.Combine(Profile, "ScanOptions.ini"), "[scanoptions]\n" + lines + "\n");
        }

        public void Run(string job)
        {
            // The exe path is quoted so that a space in the output folder does not split it, and
            // the job follows as the program's argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TSScanEngine_v3.exe") + "\" " + job);
            // UseShellExecute must be false for the EnvironmentVariables set below to reach the
            // child process.
            start.UseShellExecute = false;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
            start.EnvironmentVariables["TMPDIR"] = temp;
            start.EnvironmentVariables["TWAIN_DEVICES"] = Devices;
            using (Process process = Process.Start(start))
            {
                // A run still going after 60 seconds fails the test instead of blocking the suite,
                // and a non-zero exit code fails it too.
                Assert.True(process.WaitForExit(60000), job + " did not end");
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>Points this process's profile and scanners at the workspace.</summary>
        public void UseInProcess()
        {
            // Unlike Run, this leaves TMPDIR unchanged. Both variables stay set for any later test
            // in this process.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("TWAIN_DEVICES", Devices);
        }

        private static string FindSamplePages()
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Stops at the first ancestor that contains stubs/devices, whose "Sample Scanner"
            // folder holds the sample pages.
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "devices")))
                folder = folder.Parent;
            return Path.Combine(folder.FullName, "stubs", "devices", "Sample Scanner");
        }
    }
}
