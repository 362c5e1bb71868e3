/*
 * Tests IniFile on a Test.ini path in the Profile folder of a new Workspace. They cover a read
 * that falls back to its default, names that match whatever their case with trimmed values, and
 * writes that replace a key, add one to its section or add a section while the other lines stay.
 */
using System.IO;
using DaldeRex;
using Xunit;

namespace TSScanEngine_v3.Tests
{
    public class IniFileTests
    {
        private static string NewPath()
        {
            return Path.Combine(new Workspace().Profile, "Test.ini");
        }

        [Fact]
        public void ReadGivesTheDefaultForAMissingFileSectionOrKey()
        {
            string path = NewPath();
            Assert.Equal("default", new IniFile(path).IniReadValue("status", "info", "default"));

            File.WriteAllText(path, "[status]\ninfo=1\n");
            Assert.Equal("default", new IniFile(path).IniReadValue("other", "info", "default"));
            Assert.Equal("default", new IniFile(path).IniReadValue("status", "error", "default"));
        }

        [Fact]
        public void ReadMatchesNamesWhateverTheirCase()
        {
            string path = NewPath();
            File.WriteAllText(path, "[ScanOptions]\nFormat = pdf \n");
            Assert.Equal("pdf", new IniFile(path).IniReadValue("scanoptions", "format", ""));
        }

        [Fact]
        public void WriteCreatesWhatIsMissingAndKeepsTheRest()
        {
            string path = NewPath();
            IniFile ini = new IniFile(path);
            ini.IniWriteValue("status", "info", "1");
            File.AppendAllText(path, "\n[Scanners]\n; a comment\nLast=Alpha\n");

            // The file now holds [status], info=1, a blank line, [Scanners], the comment and
            // Last=Alpha; this call matches info despite the case and rewrites that line as
            // Info=2.
            ini.IniWriteValue("STATUS", "Info", "2");
            // The key copies goes straight after Info=2 and ahead of the blank line, since blank
            // lines don't move the section's end.
            ini.IniWriteValue("status", "copies", "3");
            // No such section exists, so [SelectedScanner] and its key are added at the end.
            ini.IniWriteValue("SelectedScanner", "scanner", "Alpha");

            Assert.Equal("2", ini.IniReadValue("status", "info", ""));
            Assert.Equal("3", ini.IniReadValue("status", "copies", ""));
            Assert.Equal("Alpha", ini.IniReadValue("Scanners", "Last", ""));
            Assert.Equal("Alpha", ini.IniReadValue("SelectedScanner", "scanner", ""));
            Assert.Contains("; a comment", File.ReadAllText(path));
        }
    }
}
