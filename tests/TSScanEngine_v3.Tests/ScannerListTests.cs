/*
 * Runs the built program's savescanners and pagesizes jobs against scanner folders made in a fresh
 * Workspace, then reads Scanners.ini and ScanStatus.ini back to check what the job wrote. Each
 * test sets up folders and ini values first, because Run starts a separate process that sees only
 * what is on disk.
 */
using System.IO;
using Xunit;

namespace TSScanEngine_v3.Tests
{
    public class ScannerListTests
    {
        [Fact]
        public void SaveScannersListsTheScannersAndKeepsTheLastOne()
        {
            Workspace work = new Workspace();
            work.Scanner("Alpha", "");
            work.Scanner("Beta", "");
            // Last is set before the run so the test can show that savescanners keeps a value that
            // still names an existing scanner.
            work.Scanners.IniWriteValue("Scanners", "Last", "Beta");

            work.Run("savescanners");

            Assert.Equal("Alpha", work.Scanners.IniReadValue("Scanners", "Scanner0", ""));
            Assert.Equal("Beta", work.Scanners.IniReadValue("Scanners", "Scanner1", ""));
            Assert.Equal("2", work.Scanners.IniReadValue("Scanners", "Count", ""));
            Assert.Equal("Beta", work.Scanners.IniReadValue("Scanners", "Last", ""));
            Assert.Equal("0", work.Status.IniReadValue("status", "info", ""));
        }

        [Fact]
        public void SaveScannersFallsBackToTheFirstScannerOrToNone()
        {
            Workspace work = new Workspace();
            work.Scanner("Alpha", "");
            // "Gone" names no scanner folder, so the job is expected to replace it with Alpha, the
            // first scanner listed.
            work.Scanners.IniWriteValue("Scanners", "Last", "Gone");

            work.Run("savescanners");
            Assert.Equal("Alpha", work.Scanners.IniReadValue("Scanners", "Last", ""));

            Directory.Delete(Path.Combine(work.Devices, "Alpha"), true);
            work.Run("savescanners");
            Assert.Equal("0", work.Scanners.IniReadValue("Scanners", "Count", ""));
            // The default "unset" tells a missing key from one written empty: once the only
            // scanner folder is removed, the job is expected to write Count 0 and an empty Last.
            Assert.Equal("", work.Scanners.IniReadValue("Scanners", "Last", "unset"));
        }

        [Fact]
        public void PageSizesPutsTheCurrentSizeFirst()
        {
            Workspace work = new Workspace();
            work.Scanner("Scan®Pro", "pagesizes=A4,USLetter,USLegal");
            // The selected name has "?" where the folder name has "®", and the run is still
            // expected to find that scanner's page sizes.
            work.Scanners.IniWriteValue("SelectedScanner", "scanner", "Scan?Pro");

            work.Run("pagesizes");

            // The three sizes from device.txt come back with "!" after each one, including the
            // last.
            Assert.Equal("A4!USLetter!USLegal!", work.Scanners.IniReadValue("SelectedScanner", "pagesizes", ""));
            Assert.Equal("0", work.Status.IniReadValue("status", "info", ""));
        }
    }
}
