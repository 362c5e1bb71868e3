/*
 * Holds scan preferences as plain fields and applies them to a Vintasoft TWAIN Device before
 * acquisition, and maps stored compression names to the library's TIFF and PDF encoder enums.
 * InitializeDeviceSettings is the entry point. When the driver UI is off, it pushes resolution,
 * page size, threshold, feeder and duplex, pixel type, indicators and scan region in that order.
 * Each step is gated by its Setup flag or value and, for some, by a capability check in a private
 * helper. A failing setting is logged and skipped, not rethrown. DisableAfterAcquire and native
 * transfer mode are set whatever ShowUI says.
 */
using System;
using System.Drawing;
using Vintasoft.Twain;
using DaldeRex;

namespace TSScanEngine3
{
    public class DeviceSettings
    {
        
        public int Brightness = 0;
        public int Contrast = 0;
        public bool Ask = false;
        public bool DSAsk = false;
        public bool DataSourceNoUI = false;
        public bool AutoBrightness = false;
        public bool AutoCrop = false;
        public bool ShowUI = false;
        public bool Invert = false;
        public bool SkipIfBlank = false;
        /// <summary>
        /// Of the Setup flags, InitializeDeviceSettings reads ResolutionSetup, PaperSizeSetup,
        /// ThresholdSetup, ColorSetup, RegionSetup and RegionSetupDriver; each one decides whether
        /// its matching value is sent to the device.
        /// </summary>
        public bool ADFSetup = false;
        public bool BrightnessSetup = false;
        public bool ColorSetup = false;
        public bool DuplexSetup = false;
        public bool ResolutionSetup = false;
        public bool PaperSizeSetup = false;
        public bool ContrastSetup = false;
        public bool RegionSetup = false;
        public bool RegionSetupDriver = false;
        public bool ThresholdSetup = false;
        internal bool IsTwain2Compatible = false;

        /// <summary>
        /// Defaults to black-and-white; Threshold is only pushed while this stays PixelType.BW.
        /// </summary>
        public PixelType Color = PixelType.BW;
        public bool Duplex = false;
        /// <summary>
        /// The four region values are used two ways: GetScanRegion rescales them against the
        /// device's current layout, while GetScanRegionDriver passes them unchanged, with
        /// regionRight and regionBottom becoming the rectangle's width and height.
        /// </summary>
        public float regionTop = 0;
        public float regionBottom = 0;
        public float regionRight = 0;
        public float regionLeft = 0;
        /// <summary>
        /// Must be assigned before GetTiffCompression is called, since that method calls Equals on
        /// it and a null value would throw NullReferenceException; the same holds for
        /// PDFCompression and GetPdfImageCompression.
        /// </summary>
        public string Compression { get; internal set; }
        public string PDFCompression { get; internal set; }
        public string Format = "Auto";
        public string DataSourceCompression = "";
        /// <summary>
        /// May be raised by IsResolutionSupported to the next supported device value, so after
        /// InitializeDeviceSettings it can differ from what the caller set.
        /// </summary>
        public int Resolution = 300;
        public PageSize PageSize = PageSize.USLetter;
        /// <summary>
        /// Compared against 128 to decide whether to push it, then scaled by the device's count of
        /// supported threshold values before being written.
        /// </summary>
        public int Threshold = 128;
        /// <summary>
        /// InitializeDeviceSettings recognises exactly "Auto Detect", "Feeder" and "Flatbed"
        /// (case-sensitive); any other value leaves the feeder's Enabled state as the driver has
        /// it.
        /// </summary>
        public string ADF = "Flatbed";
        internal int JpegQuality = 100;

        /// <summary>
        /// Walks the device's horizontal resolutions in the order returned. An exact match returns
        /// true; the first larger value overwrites this.Resolution and also returns true. With a
        /// list of 150, 200, 400, 600 and a request of 300, Resolution becomes 400. It returns
        /// false if every value is smaller or if any exception occurs.
        /// </summary>
        private bool IsResolutionSupported(ref Device device, float resolution)
        {
            bool flag = false;
            try
            {
                foreach (float num in device.GetSupportedHorizontalResolutions().GetAsFloatArray())
                {
                    if (num == resolution)
                    {
                        flag = true;
                        break;
                    }
                    if (num > resolution)
                    {
                        this.Resolution = (int)num;
                        flag = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Linear search of the device's page sizes; only TwainException is caught and turned into
        /// false, so other exceptions reach the caller.
        /// </summary>
        private bool IsPageSizeSupported(ref Device device, PageSize pageSize)
        {
            bool flag = false;
            try
            {
                foreach (PageSize supportedPageSize in device.GetSupportedPageSizes())
                {
                    if (supportedPageSize == pageSize)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            catch (TwainException ex)
            {
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Takes an opened Device by ref and writes the settings onto it. Each property write sits
        /// in its own try block, so one unsupported capability does not stop the rest.
        /// </summary>
        internal void InitializeDeviceSettings(ref Device currentDevice)
        {
            // Set first: when ShowUI is true, the whole block below is skipped and the driver's
            // own dialog governs every setting except DisableAfterAcquire and TransferMode.
            currentDevice.ShowUI = this.ShowUI;
            if (!this.ShowUI)
            {
                // The && short-circuit means IsResolutionSupported runs only when ResolutionSetup
                // is on, and it may rewrite this.Resolution before the next line reads it, so the
                // check has to come before the assignment.
                if (this.ResolutionSetup && IsResolutionSupported(ref currentDevice, this.Resolution))
                {
                    try
                    {
                        currentDevice.Resolution = new Resolution(this.Resolution, this.Resolution);
                    }
                    catch (TwainException ex)
                    {
                        TwainConsoleDemo.Functions.log(ex.Message, "Set Resolution", currentDevice.Info.ProductName, this.Resolution.ToString());
                    }
                }
                    // The page size is left alone when RegionSetup is on; the region step further
                    // down sets the image layout instead.
                    if (this.PaperSizeSetup && this.RegionSetup == false && this.IsPageSizeSupported(ref currentDevice, this.PageSize))
                    {
                        try
                        {
                            currentDevice.PageSize = this.PageSize;
                        }
                        catch (TwainException ex)
                        {

                            TwainConsoleDemo.Functions.log(ex.Message, "Set Page Size", currentDevice.Info.ProductName, this.PageSize.ToString());
                        }
                    }
                    // 128 is treated as the device default, so only a non-default threshold that
                    // was set up, in black-and-white mode, is pushed to the device.
                    if (this.ThresholdSetup && this.Color == PixelType.BW && this.Threshold != 128)
                    {
                        float[] array = null;
                        try
                        {
                            // Supported values are only queried when the device is in the Opened
                            // state; otherwise array stays null and the threshold step is skipped.
                            if (currentDevice.State == DeviceState.Opened && currentDevice.GetSupportedThresholdValues() != null)
                            {
                                array = currentDevice.GetSupportedThresholdValues().GetAsFloatArray();
                            }
                        }
                        catch (Exception e)
                        {
                        TWLog.Instance.Debug("GetSupportedThresholdValues 1 exception, message: " + e.Message, LogLevel.INFO, true);
                        TwainConsoleDemo.Functions.log(e.Message, "GetSupportedThresholdValues", currentDevice.Info.ProductName, this.PageSize.ToString());
                    }
                    if(array != null)
                    { 
                        // Scales by how many values the device reports, not by their range: with
                        // 1024 supported values and Threshold 64, thres = 1024 / 256 × 64 = 256;
                        // with 101 values and Threshold 200 it is about 78.9.
                        float thres = array.Length / 256f * this.Threshold;
                        try
                        {
                            // The scaled value is written only when the device currently reports a
                            // nonzero threshold; reading the property can also throw, which lands
                            // in the catch below.
                            if (currentDevice.Threshold != 0f)
                            {
                                currentDevice.Threshold = thres;
                            }
                            
                        }
                        catch (Exception e)
                        {
                        TWLog.Instance.Debug("GetSupportedThresholdValues 2 exception, message: " + e.Message, LogLevel.INFO, true);
                        TwainConsoleDemo.Functions.log(e.Message, "Get Set Threshold", currentDevice.Info.ProductName, this.PageSize.ToString());
                    }
                    }

                    }
                    // HasFeeder returns false when the query throws, in which case duplex and
                    // feeder selection are both skipped.
                    if (this.HasFeeder(ref currentDevice))
                    {
                        if (this.Duplex)
                        {
                            try
                            {
                                // Duplex is enabled only when the driver reports some duplex mode;
                                // otherwise it is forced off, even though Duplex was requested.
                                if (currentDevice.DocumentFeeder.DuplexMode != DuplexMode.NotSupported)
                                {
                                    currentDevice.DocumentFeeder.DuplexEnabled = true;
                                }
                                else
                                {
                                    currentDevice.DocumentFeeder.DuplexEnabled = false;
                                }

                            }
                            catch (TwainException ex)
                            {
                                TwainConsoleDemo.Functions.log(ex.Message, "Set Get Duplex", currentDevice.Info.ProductName, "");
                            }
                        }
                        else
                        {
                            try
                            {
                                currentDevice.DocumentFeeder.DuplexEnabled = false;
                            }
                            catch (TwainException ex)
                            {
                                TwainConsoleDemo.Functions.log(ex.Message, "Set False Duplex", currentDevice.Info.ProductName, "");
                            }
                        }
                        // "Auto Detect" enables the feeder only when paper is loaded and the
                        // device is not WIA; otherwise nothing is changed and the driver's current
                        // source stays in effect.
                        if (this.ADF.Equals("Auto Detect"))
                        {
                            try
                            {
                                if (currentDevice.DocumentFeeder.Loaded && !currentDevice.Info.IsWIA)
                                {
                                    currentDevice.DocumentFeeder.Enabled = true;
                                    // An XferCount of -1 asks the TWAIN source to transfer as many
                                    // pages as the feeder provides, rather than a fixed number.
                                    currentDevice.XferCount = -1;
                                }
                            }
                            catch (TwainException ex)
                            {
                                TwainConsoleDemo.Functions.log(ex.Message, "Feeder Loaded", currentDevice.Info.ProductName, "");
                            }
                        }
                        else if (this.ADF.Equals("Feeder"))
                        {
                            try
                            {
                                currentDevice.DocumentFeeder.Enabled = true;
                                currentDevice.XferCount = -1;
                            }
                            catch (TwainException ex)
                            {
                                TwainConsoleDemo.Functions.log(ex.Message, "Set Feeder Enabled", currentDevice.Info.ProductName, "");
                            }
                        }
                        else if (this.ADF.Equals("Flatbed"))
                        {
                            try
                            {
                                currentDevice.DocumentFeeder.Enabled = false;
                            }
                            catch (TwainException ex)
                            {
                                TwainConsoleDemo.Functions.log(ex.Message, "Set Feeder Enabled", currentDevice.Info.ProductName, "");
                            }
                        }
                    }
                    // With ColorSetup on, Color is applied only if the device lists it; an
                    // unsupported value leaves the driver's pixel type as it is. With ColorSetup
                    // off, RGB is forced regardless of Color.
                    if (this.ColorSetup)
                    {
                        if (this.IsPixelTypeSupported(ref currentDevice, this.Color))
                        {
                            try
                            {
                                currentDevice.PixelType = this.Color;
                            }
                            catch (TwainException ex)
                            {
                                TwainConsoleDemo.Functions.log(ex.Message, "Set Color Mode", currentDevice.Info.ProductName, this.Color.ToString());
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            currentDevice.PixelType = PixelType.RGB;
                        }
                        catch (TwainException ex)
                        {
                            TwainConsoleDemo.Functions.log(ex.Message, "Set Color Mode", currentDevice.Info.ProductName, this.Color.ToString());
                        }
                    }

                    try
                    {
                        // A failure to turn off the progress indicators is swallowed without
                        // logging.
                        currentDevice.ShowIndicators = false;
                    }
                    catch (TwainException ex)
                    {
                    }
                // Reads the device's current layout so GetScanRegion can scale the stored region
                // against it, then writes the result back. If RegionSetupDriver is also on, its
                // Set call below runs later and wins.
                if (this.RegionSetup)
                {
                    try
                    {
                        RectangleF layout = currentDevice.ImageLayout.Get();
                        RectangleF scanRegion = this.GetScanRegion(layout);
                        currentDevice.ImageLayout.Set(scanRegion);
                    }
                    catch (TwainException ex)
                    {
                        TwainConsoleDemo.Functions.log(ex.Message, "Set Image Layout", currentDevice.Info.ProductName, "");
                    }

                }
                if (this.RegionSetupDriver)
                {
                    try
                    {
                        RectangleF scanRegionDriver = this.GetScanRegionDriver();
                        currentDevice.ImageLayout.Set(scanRegionDriver.X, scanRegionDriver.Y, scanRegionDriver.Width, scanRegionDriver.Height);
                    }
                    catch (TwainException ex)
                    {
                        TwainConsoleDemo.Functions.log(ex.Message, "Set Image Layout", currentDevice.Info.ProductName, "");
                    }

                }
            }
            
            // Outside the ShowUI block, so it applies in every case: the source is disabled once
            // acquisition finishes.
            currentDevice.DisableAfterAcquire = true;
            try
            {
                // A failure here is only logged; acquisition proceeds with whatever transfer mode
                // the device already had.
                currentDevice.TransferMode = TransferMode.Native;
            }
            catch (TwainException ex)
            {
                TwainConsoleDemo.Functions.log(ex.Message, "Set TransferMode", currentDevice.Info.ProductName, "");
            }
        }


        /// <summary>
        /// Maps Compression by exact, case-sensitive comparison: "JPG" and "JPG(in TIFF)" both give
        /// Jpeg, "CCITT4FAX" gives Ccitt4, "ZIP" gives PKZip, and any unrecognised string falls
        /// back to Auto, just as "AUTO" does.
        /// </summary>
        public Vintasoft.Twain.ImageEncoders.TiffCompression GetTiffCompression()
        {
            Vintasoft.Twain.ImageEncoders.TiffCompression tiffCompression;
            if (this.Compression.Equals("JPG"))
            {
                tiffCompression = Vintasoft.Twain.ImageEncoders.TiffCompression.Jpeg;
            }
            else if (this.Compression.Equals("JPG(in TIFF)"))
            {
                tiffCompression = Vintasoft.Twain.ImageEncoders.TiffCompression.Jpeg;
            }
            else if (this.Compression.Equals("LZW"))
            {
                tiffCompression = Vintasoft.Twain.ImageEncoders.TiffCompression.LZW;
            }
            else if (this.Compression.Equals("NONE"))
            {
                tiffCompression = Vintasoft.Twain.ImageEncoders.TiffCompression.None;
            }
            else if (this.Compression.Equals("CCITT4FAX"))
            {
                tiffCompression = Vintasoft.Twain.ImageEncoders.TiffCompression.Ccitt4;
            }
            else if (this.Compression.Equals("ZIP"))
            {
                tiffCompression = Vintasoft.Twain.ImageEncoders.TiffCompression.PKZip;
            }
            else if (this.Compression.Equals("AUTO"))
            {
                tiffCompression = Vintasoft.Twain.ImageEncoders.TiffCompression.Auto;
            }
            else
            {
                tiffCompression = Vintasoft.Twain.ImageEncoders.TiffCompression.Auto;
            }
            return tiffCompression;
        }
        /// <summary>
        /// Same string table as GetTiffCompression but reads PDFCompression and returns the PDF
        /// encoder's enum, with Ccitt4Fax and Zip in place of Ccitt4 and PKZip; unknown strings
        /// give Auto.
        /// </summary>
        public Vintasoft.Twain.ImageEncoders.PdfImageCompression GetPdfImageCompression()
        {
            Vintasoft.Twain.ImageEncoders.PdfImageCompression pdfImageCompression;
            if (this.PDFCompression.Equals("JPG"))
            {
                pdfImageCompression = Vintasoft.Twain.ImageEncoders.PdfImageCompression.Jpeg;
            }
            else if (this.PDFCompression.Equals("JPG(in TIFF)"))
            {
                pdfImageCompression = Vintasoft.Twain.ImageEncoders.PdfImageCompression.Jpeg;
            }
            else if (this.PDFCompression.Equals("LZW"))
            {
                pdfImageCompression = Vintasoft.Twain.ImageEncoders.PdfImageCompression.LZW;
            }
            else if (this.PDFCompression.Equals("NONE"))
            {
                pdfImageCompression = Vintasoft.Twain.ImageEncoders.PdfImageCompression.None;
            }
            else if (this.PDFCompression.Equals("CCITT4FAX"))
            {
                pdfImageCompression = Vintasoft.Twain.ImageEncoders.PdfImageCompression.Ccitt4Fax;
            }
            else if (this.PDFCompression.Equals("ZIP"))
            {
                pdfImageCompression = Vintasoft.Twain.ImageEncoders.PdfImageCompression.Zip;
            }
            else if (this.PDFCompression.Equals("AUTO"))
            {
                pdfImageCompression = Vintasoft.Twain.ImageEncoders.PdfImageCompression.Auto;
            }
            else
            {
                pdfImageCompression = Vintasoft.Twain.ImageEncoders.PdfImageCompression.Auto;
            }
            return pdfImageCompression;
        }
        /// <summary>
        /// Passes the stored values straight through as X = regionLeft, Y = regionTop, Width =
        /// regionRight and Height = regionBottom, with no scaling.
        /// </summary>
        private System.Drawing.RectangleF GetScanRegionDriver()
        {
            return new System.Drawing.RectangleF(this.regionLeft, this.regionTop, this.regionRight, this.regionBottom);
        }
        /// <summary>
        /// Divides 216 and 279 by the layout's Right and Bottom to get two ratios, then divides
        /// each stored region value by its ratio, which equals region × layout edge ÷ 216 or 279.
        /// For example, layout Right 8.5 and regionLeft 50 give rights ≈ 25.41 and left ≈ 1.97. The
        /// results become X, Y, Width and Height.
        /// </summary>
        private System.Drawing.RectangleF GetScanRegion(RectangleF layout)
        {
            float left;
            float top;
            float bottom;
            float right;
            RectangleF returnvalue;
            try
            {
                left = 0;
                top = 0;
                bottom = 0;
                right = 0;
                TWLog.Instance.Debug("GetScanRegion -> layout.Left: " + layout.Left + ", layout.Top: " + layout.Top + ", layout.Right: " + layout.Right + ", layout.Bottom: " + layout.Bottom, LogLevel.INFO, true);
                // Float division by zero does not throw: a zero Right or Bottom makes the ratio
                // infinite, so the scaled values become 0 rather than reaching the catch.
                float rights = 216 / layout.Right;
                float bottoms = 279 / layout.Bottom;

                TWLog.Instance.Debug("GetScanRegion -> rights: " + rights + ", bottoms: " + bottoms, LogLevel.INFO, true);
                TWLog.Instance.Debug("GetScanRegion -> regionLeft: " + regionLeft + ", regionTop: " + regionTop + ", regionRight: " + regionRight + ", regionBottom: " + regionBottom, LogLevel.INFO, true);

                left = regionLeft / rights;
                top = regionTop / bottoms;
                right = regionRight / rights;
                bottom = regionBottom / bottoms;
                TWLog.Instance.Debug("GetScanRegion -> left: " + left + ", top: " + top + ", right: " + right + ", bottom: " + bottom, LogLevel.INFO, true);
                returnvalue = new RectangleF(left, top, right, bottom);
            }
            catch(Exception e)
            {
                // Any exception yields an empty rectangle, which is then sent to the device as the
                // layout.
                returnvalue = new RectangleF(0, 0, 0, 0);
            }
            return returnvalue;
        }
        /// <summary>
        /// Linear search of the device's pixel types; a TwainException is swallowed and reported as
        /// unsupported.
        /// </summary>
        private bool IsPixelTypeSupported(ref Device currentDevice, PixelType color)
        {
            bool flag = false;
            try
            {
                foreach (PixelType pixelType in currentDevice.GetSupportedPixelTypes())
                {
                    if (pixelType == color)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            catch (TwainException ex)
            {

            }
            return flag;
        }
        /// <summary>
        /// Returns the device's HasFeeder flag; when the query throws a TwainException, it logs the
        /// error and reports no feeder.
        /// </summary>
        private bool HasFeeder(ref Device currentDevice)
        {
            try
            {
                return currentDevice.HasFeeder;
            }
            catch (TwainException ex)
            {

                TwainConsoleDemo.Functions.log(ex.Message, "Feeder Present", currentDevice.Info.ProductName, this.PageSize.ToString());
            }
            return false;
        }
    }
}
