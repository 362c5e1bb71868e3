/*
 * Runs whole scans through the Workspace helpers and VintasoftBridge, then checks the saved pages
 * with Magick.NET and the values read back through work.Status and work.Scanners. The cases cover
 * single-page JPEG, multi-page TIFF and PDF, the automatic format choice, skipping blank pages,
 * the page adjustments, a missing scanner and an empty feeder, and the question asked between
 * passes. Several tests run more than one scan in one workspace, and each later run's files are
 * checked by name.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ImageMagick;
using TSScanEngine3;
using Vintasoft.Twain;
using Xunit;

namespace TSScanEngine_v3.Tests
{
    public class ScanTests
    {
        [Fact]
        public void ScanSavesEachJpegPageAndReportsTheScan()
        {
            Workspace work = new Workspace();
            work.Scanner("Alpha", "feeder=true", "page", "page");
            work.ScanOptions("scanner=Alpha\nadf=Feeder\ncolor=Color\nformat=jpg");

            work.Run("scan");

            // Two JPEG pages are named Image01 and Image02, and the status names the last one,
            // counts two copies and ends at progress 100.
            string last = Path.Combine(work.Images, "Image02.jpg");
            Assert.Equal(MagickFormat.Jpeg, new MagickImageInfo(Path.Combine(work.Images, "Image01.jpg")).Format);
            Assert.Equal(MagickFormat.Jpeg, new MagickImageInfo(last).Format);
            Assert.Equal("1", work.Status.IniReadValue("status", "info", ""));
            Assert.Equal(last, work.Status.IniReadValue("status", "filename", ""));
            Assert.Equal("2", work.Status.IniReadValue("status", "copies", ""));
            Assert.Equal("100", work.Status.IniReadValue("status", "progress", ""));
            Assert.Equal("Alpha", work.Scanners.IniReadValue("Scanners", "Last", ""));
        }

        [Fact]
        public void ScanSavesThreePagesInOneTiffOrPdf()
        {
            Workspace work = new Workspace();
            work.Scanner("Alpha", "feeder=true", "page", "page", "page");
            work.ScanOptions("adf=Feeder\ncolor=Color\nformat=tif\ncompression=LZW");
            work.Run("scan");
            // All three pages go into the single file Image00.tif, and Pages also checks that
            // there are exactly three.
            Assert.All(Pages(Path.Combine(work.Images, "Image00.tif"), 3), page => Assert.Equal(CompressionMethod.LZW, page.Compression));

            work.ScanOptions("adf=Feeder\ncolor=Black/White\nformat=pdf");
            work.Run("scan");
            // The PDF is read as raw ASCII text: "/Count 3" is the page count in its page tree,
            // and /CCITTFaxDecode is the PDF filter for CCITT-encoded pages, as black and white
            // pages are expected to be.
            string pdf = File.ReadAllText(Path.Combine(work.Images, "Image00.pdf"), Encoding.ASCII);
            Assert.Contains("/Count 3", pdf);
            Assert.Contains("/CCITTFaxDecode", pdf);
        }

        [Fact]
        public void AutoFormatSavesBlackAndWhiteAsGroup4TiffAndColorAsJpeg()
        {
            Workspace work = new Workspace();
            work.Scanner("Alpha", "", "page");
            // No format is given, so the black and white page is expected as a Group 4 TIFF, while
            // the colour run that follows gives a JPEG.
            work.ScanOptions("color=Black/White");
            work.Run("scan");
            Assert.Equal(CompressionMethod.Group4, Pages(Path.Combine(work.Images, "Image00.tif"), 1)[0].Compression);

            work.ScanOptions("color=Color\nDataSourceCompression=JPG");
            work.Run("scan");
            Assert.Equal(MagickFormat.Jpeg, new MagickImageInfo(Path.Combine(work.Images, "Image01.jpg")).Format);
        }

        [Fact]
        public void SkipIfBlankLeavesOutBlankPagesAfterTheFirst()
        {
            Workspace work = new Workspace();
            // The first blank page is kept and the last is dropped, which leaves two pages in the
            // TIFF.
            work.Scanner("Alpha", "feeder=true", "blank", "page", "blank");
            work.ScanOptions("adf=Feeder\ncolor=Mono\nformat=tif\ncompression=LZW\nskipifblank=skip");

            work.Run("scan");

            Assert.Equal(2, Pages(Path.Combine(work.Images, "Image00.tif"), 2).Count);
        }

        [Fact]
        public void BrightnessContrastInvertAndAutoCropChangeTheSavedPage()
        {
            Workspace work = new Workspace();
            work.Scanner("Alpha", "", "page");
            // Each Scanned call scans again and reads Image01.jpg, so every result is compared
            // with this baseline from the same page.
            IChannelStatistics plain = Scanned(work, "").Statistics().Composite();

            Assert.True(Scanned(work, "brightness=150").Statistics().Composite().Mean > plain.Mean);
            Assert.True(Scanned(work, "brightness=100\ncontrast=180").Statistics().Composite().StandardDeviation > plain.StandardDeviation);
            Assert.True(Scanned(work, "invert=invert").Statistics().Composite().Mean < plain.Mean);
            Assert.True(Scanned(work, "size=Auto Crop").Width < Scanned(work, "").Width);
        }

        [Fact]
        public void ScanFailsWithoutAScannerAndIsCanceledWhenTheFeederIsEmpty()
        {
            Workspace work = new Workspace();
            work.ScanOptions("format=jpg");
            // With no scanner set up, the status info is 3 and an error text is written.
            work.Run("scan");
            Assert.Equal("3", work.Status.IniReadValue("status", "info", ""));
            Assert.NotEqual("", work.Status.IniReadValue("status", "error", ""));

            work.Scanner("Alpha", "feeder=true");
            work.ScanOptions("adf=Feeder\nformat=jpg");
            work.Run("scan");
            Assert.Equal("2", work.Status.IniReadValue("status", "info", ""));
        }

        [Fact]
        public void AskScansAnotherPassOnYesAndEndsOnNo()
        {
            Workspace work = new Workspace();
            work.Scanner("Alpha", "", "page", "page", "page");
            work.UseInProcess();
            Queue<DialogResult> answers = new Queue<DialogResult>(new[] { DialogResult.Yes, DialogResult.No });
            // A Windows Forms timer ticks on the UI thread, including while a modal dialog pumps
            // messages, and setting DialogResult on a modal form closes it, so the two queued
            // answers close the two questions in order.
            Timer answer = new Timer { Interval = 200 };
            answer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Text == "TSScan Question" && answers.Count > 0)
                    {
                        form.DialogResult = answers.Dequeue();
                        break;
                    }
                }
            };
            answer.Start();
            // The device has no feeder, so each pass takes one page: Yes starts a second pass and
            // No ends the scan before the third page, which leaves two pages in the TIFF.
            DeviceSettings settings = new DeviceSettings { Ask = true, Format = "tif", Compression = "LZW", PDFCompression = "" };

            Directory.CreateDirectory(work.Images);
            new VintasoftBridge().Scan("Alpha", settings, work.Images);
            answer.Stop();

            // An empty queue shows that both questions appeared and were answered.
            Assert.Empty(answers);
            Assert.Equal(2, Pages(Path.Combine(work.Images, "Image00.tif"), 2).Count);
        }

        /// <summary>
        /// Mono JPEG is the base, and the extra options lines are added after it.
        /// </summary>
        private static MagickImage Scanned(Workspace work, string options)
        {
            work.ScanOptions("color=Mono\nformat=jpg\n" + options);
            work.Run("scan");
            return new MagickImage(Path.Combine(work.Images, "Image01.jpg"));
        }

        /// <summary>
        /// The page count is asserted here, so each caller also checks how many pages the file
        /// holds.
        /// </summary>
        private static MagickImageCollection Pages(string path, int count)
        {
            MagickImageCollection pages = new MagickImageCollection(path);
            Assert.Equal(count, pages.Count);
            return pages;
        }
    }
}
