/*
 * Checks how the engine turns text settings into scan values. ScanOptions are read from a
 * ScanOptions.ini written into a Workspace profile, DeviceSettings compression strings are mapped
 * to TIFF and PDF encoder settings, and a requested resolution is matched against a stub scanner's
 * supported list. These tests run the engine's classes inside this process, so UseInProcess must
 * point the environment at the workspace before any ScanOptions or DeviceManager is created.
 */
using TSScanEngine3;
using TwainConsoleDemo;
using Vintasoft.Twain;
using Vintasoft.Twain.ImageEncoders;
using Xunit;

namespace TSScanEngine_v3.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Writes the lines under a [scanoptions] section and points this process at the profile
        /// before constructing, so the new ScanOptions reflects exactly these lines.
        /// </summary>
        private static ScanOptions Options(string lines)
        {
            Workspace work = new Workspace();
            work.UseInProcess();
            work.ScanOptions(lines);
            return new ScanOptions();
        }

        [Fact]
        public void OptionsScaleBrightnessAndContrastFromTheMiddleOf200()
        {
            // Worked example: brightness 150 is 50 above the midpoint 100, and the EZ value is ten
            // times that, 500. Contrast 80 gives -20 and -200 the same way.
            ScanOptions options = Options("brightness=150\ncontrast=80");
            Assert.Equal(50, options.Brightness);
            Assert.Equal(500, options.EZBrightness);
            Assert.Equal(-20, options.Contrast);
            Assert.Equal(-200, options.EZContrast);
            Assert.True(options.brightnesssetup && options.contrastsetup);
        }

        [Fact]
        public void OptionsThatDoNotParseKeepTheirDefaults()
        {
            // None of the three values is a number, so each keeps its default (300, 60, 128), and
            // where a setup flag is checked it stays false.
            ScanOptions options = Options("resolution=high\nquality=\nthreshold=x");
            Assert.Equal(300, options.Resolution);
            Assert.False(options.resolutionsetup);
            Assert.Equal(60, options.Quality);
            Assert.Equal(128, options.Threshold);
            Assert.False(options.thresholdsetup);
        }

        [Theory]
        [InlineData("A4", PageSize.A4, true, false)]
        [InlineData("Auto Crop", PageSize.USLetter, false, true)]
        [InlineData("Letter", PageSize.USLetter, false, false)]
        public void OptionsReadPageSizeNames(string size, PageSize pageSize, bool papersizesetup, bool autoCrop)
        {
            ScanOptions options = Options("size=" + size);
            Assert.Equal(pageSize, options.PSize);
            Assert.Equal(papersizesetup, options.papersizesetup);
            Assert.Equal(autoCrop, options.AutoCrop);
        }

        [Theory]
        [InlineData("A3")]
        [InlineData("A7")]
        [InlineData("A8")]
        public void PageCodeIsTheTwainNumberOfTheSize(string size)
        {
            ScanOptions options = Options("size=" + size);
            // For these sizes, the EZ page code must equal the PageSize enum's numeric value.
            Assert.Equal((int)options.PSize, options.EZPageSize);
        }

        [Theory]
        [InlineData("JPG(in TIFF)", TiffCompression.Jpeg, PdfImageCompression.Jpeg)]
        [InlineData("LZW", TiffCompression.LZW, PdfImageCompression.LZW)]
        [InlineData("NONE", TiffCompression.None, PdfImageCompression.None)]
        [InlineData("CCITT4FAX", TiffCompression.Ccitt4, PdfImageCompression.Ccitt4Fax)]
        [InlineData("ZIP", TiffCompression.PKZip, PdfImageCompression.Zip)]
        [InlineData("lzw", TiffCompression.Auto, PdfImageCompression.Auto)]
        public void CompressionTextMapsToTheEncoderCompression(string text, TiffCompression tiff, PdfImageCompression pdf)
        {
            DeviceSettings settings = new DeviceSettings { Compression = text, PDFCompression = text };
            Assert.Equal(tiff, settings.GetTiffCompression());
            Assert.Equal(pdf, settings.GetPdfImageCompression());
        }

        [Fact]
        public void ResolutionSnapsUpToTheNextSupportedValue()
        {
            Workspace work = new Workspace();
            work.Scanner("Alpha", "resolutions=150,300,600");
            work.UseInProcess();
            DeviceManager manager = new DeviceManager();
            manager.Open();
            Device device = manager.Devices.Find("Alpha");
            device.Open();
            // 250 is not one of 150, 300 or 600, so the next supported value up, 300, is expected
            // in both the settings and the device.
            DeviceSettings settings = new DeviceSettings { Resolution = 250, ResolutionSetup = true };

            settings.InitializeDeviceSettings(ref device);
            Assert.Equal(300, settings.Resolution);
            Assert.Equal(300f, device.Resolution.Horizontal);

            // 700 is above every supported value. The settings keep 700, and the device stays at
            // the 300 set by the previous call.
            settings.Resolution = 700;
            settings.InitializeDeviceSettings(ref device);
            Assert.Equal(700, settings.Resolution);
            Assert.Equal(300f, device.Resolution.Horizontal);
        }
    }
}
