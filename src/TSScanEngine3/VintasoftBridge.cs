/*
 * Drives TWAIN scanners through a device manager: Scan opens the named or default device, runs
 * acquisitions, encodes each accepted page as jpg, tif or pdf into a target folder, and reports
 * progress and outcome through an ini status file. GetScannerList and GetScannerPageSizes query
 * devices for product names and page sizes. Each public method opens its own device manager and
 * closes it, together with any device it opened, in a finally block. Scan nests two loops: the
 * inner one calls AcquireModal until it returns None, and the outer one repeats the acquisition
 * while the user asks for more pages. A static progress counter is shared between Scan and the
 * progress event handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Vintasoft.Twain;
using Vintasoft.Twain.ImageEncoders;

namespace TSScanEngine3
{
    /// <summary>
    /// Takes an int and no type parameter, so the generic EventHandler&lt;T&gt; used in Scan still
    /// resolves to the System delegate rather than to this one.
    /// </summary>
    public delegate void EventHandler(int acquireModalState);

    public class VintasoftBridge
    {
        /// <summary>
        /// Static, so it is shared by every bridge instance; the progress handler raises it and
        /// Scan resets it to 0 after each page and when a scan completes.
        /// </summary>
        private static int imageAcquiringProgress = 0;

        /// <summary>
        /// Registers the TWAIN library through a global settings object; this runs before any
        /// instance method can open a device manager.
        /// </summary>
        public VintasoftBridge()
        {
            TwainGlobalSettings twainSettings = new TwainGlobalSettings();
            twainSettings.Register("Example User", "support@vendor.example", "YOUR_REGISTRATION_KEY");
            
        }

        /// <summary>
        /// Acquires pages from the named scanner until the user stops, cancels or the scan fails,
        /// saving each kept page into directoryForImages. Outcomes go to the "status" section of
        /// ScanStatus.ini: info is 0 after a page is saved, 1 on completion, 2 on cancel or on
        /// closing the UI without completion, and 3 on failure or exception.
        /// </summary>
        public void Scan(string scannerName, DeviceSettings deviceSettings, string directoryForImages)
        {
            DeviceManager deviceManager = null;
            Device currentDevice = null;
            // Reassigned at the top of every outer-loop pass, so this starting value is not what
            // decides whether the loop repeats.
            bool stopScanningRequested = true;
            // Counts pages actually saved; its only use is to force the first page to be saved
            // even if it is blank.
            int imageCounter = 0;
            // Extension given to the output file; set per page from the chosen format, or derived
            // from pixel type and compression when the format is "Auto".
            string fileFormat = "";

            // Both ini files sit in the profile location: ScanStatus.ini receives info, error,
            // filename and copies values, and Scanners.ini records the last device used.
            string pathTS = TwainConsoleDemo.Functions.profilelocation("");
            DaldeRex.IniFile status = new DaldeRex.IniFile(pathTS + "ScanStatus.ini");
            DaldeRex.IniFile scanners = new DaldeRex.IniFile(pathTS + "Scanners.ini");

            try
            {
                #region DeviceManager
                deviceManager = new DeviceManager();
                deviceManager.ApplicationProductName = "QuaroRio TSScan";
                deviceManager.IsTwain2Compatible = deviceSettings.IsTwain2Compatible;

                deviceManager.Open();

                DaldeRex.TWLog.Instance.Debug("Opened device manager.", DaldeRex.LogLevel.INFO, true);

                // The lookup uses the name with '®' in place of every '?', so "Model? 10" is
                // searched as "Model® 10".
                if (scannerName.Contains("?"))
                {
                    scannerName = scannerName.Replace("?", "®");
                }
                // When no device matches the name, the default device is used instead of failing.
                currentDevice = deviceManager.Devices.Find(scannerName);
                if (currentDevice == null)
                    currentDevice = deviceManager.DefaultDevice;

                if (currentDevice.State == DeviceState.Closed)
                    currentDevice.Open();

                DaldeRex.TWLog.Instance.Debug("Opened device: " + currentDevice.Info.ProductName, DaldeRex.LogLevel.INFO, true);

                // Subscribes before any acquisition so progress events from AcquireModal reach the
                // handler below.
                currentDevice.ImageAcquiringProgress += new EventHandler<ImageAcquiringProgressEventArgs>(CurrentDevice_ImageAcquiringProgress);

                AcquireModalState acquireModalState = AcquireModalState.None;

                int scannedCopiesCount = 0;
                string outputFilePath = directoryForImages;

                // Initial path, written as the filename on ScanCompleted if no page is acquired
                // first; note it starts with lowercase "image0", unlike the per-page names built
                // later.
                string filePath = System.IO.Path.Combine(outputFilePath, ("image0" + scannedCopiesCount.ToString() + "." + deviceSettings.Format));

                //Initial set of scanner settings
                deviceSettings.InitializeDeviceSettings(ref currentDevice);

                // Each pass runs one full acquisition session; it repeats only while
                // stopScanningRequested stays false.
                do
                {
                    #region Log parameters
                    //Logging
                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> deviceSettings.DataSourceNoUI: " + deviceSettings.DataSourceNoUI, DaldeRex.LogLevel.INFO, true);
                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> deviceSettings.DSAsk: " + deviceSettings.DSAsk, DaldeRex.LogLevel.INFO, true);
                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> deviceSettings.Ask: " + deviceSettings.Ask, DaldeRex.LogLevel.INFO, true);
                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> deviceSettings.Compression: " + deviceSettings.Compression, DaldeRex.LogLevel.INFO, true);
                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> deviceSettings.PDFCompression: " + deviceSettings.PDFCompression, DaldeRex.LogLevel.INFO, true);
                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> deviceSettings.Resolution: " + deviceSettings.Resolution, DaldeRex.LogLevel.INFO, true);
                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> deviceSettings.ResolutionSetup: " + deviceSettings.ResolutionSetup, DaldeRex.LogLevel.INFO, true);
                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> deviceSettings.GetTiffCompression: " + deviceSettings.GetTiffCompression(), DaldeRex.LogLevel.INFO, true);
                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> deviceSettings.GetPdfImageCompression: " + deviceSettings.GetPdfImageCompression(), DaldeRex.LogLevel.INFO, true);
                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> deviceSettings.DataSourceCompression: " + deviceSettings.DataSourceCompression, DaldeRex.LogLevel.INFO, true);
                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> currentDevice.TransferMode: " + currentDevice.TransferMode, DaldeRex.LogLevel.INFO, true);
                    #endregion

                    // Whether to offer another pass depends on the UI mode: DSAsk applies when the
                    // data source runs without UI, Ask otherwise. Either flag false means a single
                    // pass.
                    if (deviceSettings.DataSourceNoUI)
                    {
                        stopScanningRequested = !deviceSettings.DSAsk;
                    }
                    else
                    {
                        stopScanningRequested = !deviceSettings.Ask;
                        if (!stopScanningRequested)
                        {
                            //Initial set of scanner settings
                            try
                            {
                                // The device may have been closed by the previous session, so it
                                // is reopened and its settings reapplied; a TwainDeviceException
                                // here is only shown to the user and the acquisition is still
                                // attempted.
                                if (currentDevice.State == DeviceState.Closed)
                                {
                                    currentDevice.Open();
                                    deviceSettings.InitializeDeviceSettings(ref currentDevice);
                                }
                            }
                            catch (TwainDeviceException ex)
                            {
                                MessageBox.Show("Exception while scanning. Message: " + ex.Message + Environment.NewLine + "Stack Trace: " + ex.StackTrace, "TSScan Client - Engine 3", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                    }

                    // AcquireModal returns one state per call; the loop keeps handling states
                    // until None, which ends this session.
                    do
                    {
                        acquireModalState = currentDevice.AcquireModal();

                        switch (acquireModalState)
                        {
                            case AcquireModalState.ImageAcquired:
                                DaldeRex.TWLog.Instance.Debug("Engine 3 -> ImageAcquired", DaldeRex.LogLevel.INFO, true);

                                TwainImageEncoderSettings imageEncoderSettings = null;

                                // Software brightness and contrast are applied only when the
                                // scanner UI is hidden, automatic brightness is off, brightness
                                // setup is on, and the page is not black-and-white.
                                if (!deviceSettings.ShowUI && !deviceSettings.AutoBrightness && deviceSettings.BrightnessSetup && currentDevice.AcquiredImage.ImageInfo.PixelType != PixelType.BlackAndWhite)
                                {
                                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> ChangeBrightness and ChangeContrast ", DaldeRex.LogLevel.INFO, true);
                                    currentDevice.AcquiredImage.ChangeBrightness(deviceSettings.Brightness);
                                    currentDevice.AcquiredImage.ChangeContrast(deviceSettings.Contrast);
                                }

                                DaldeRex.TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> deviceSettings.Format: " + deviceSettings.Format + ", deviceSettings.DataSourceCompression: " + deviceSettings.DataSourceCompression, DaldeRex.LogLevel.INFO, true);
                                // In "Auto" mode bitonal pages become Group4 multi-page TIFF;
                                // other pages follow DataSourceCompression: "JPG" gives single jpg
                                // files, "JPG(in TIFF)" gives JPEG-in-TIFF, and "NONE" gives LZW
                                // TIFF. Any other value leaves the encoder settings null and
                                // fileFormat unchanged.
                                if (deviceSettings.Format.Equals("Auto"))
                                {
                                    if (currentDevice.AcquiredImage.ImageInfo.PixelType == PixelType.BlackAndWhite)
                                    {
                                        fileFormat = "tif";
                                        TwainTiffEncoderSettings tiffEncoderSettings = new TwainTiffEncoderSettings();
                                        tiffEncoderSettings.TiffCompression = TiffCompression.Group4;
                                        tiffEncoderSettings.JpegQuality = deviceSettings.JpegQuality;
                                        tiffEncoderSettings.TiffMultiPage = true;
                                        imageEncoderSettings = tiffEncoderSettings;
                                    }
                                    else
                                    {
                                        DaldeRex.TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> deviceSettings.DataSourceCompression: " + deviceSettings.DataSourceCompression, DaldeRex.LogLevel.INFO, true);

                                        if (deviceSettings.DataSourceCompression.Equals("JPG"))
                                        {
                                            fileFormat = "jpg";

                                            // Raising the count per jpg page gives each page its
                                            // own file name, since jpg output is one file per
                                            // page.
                                            scannedCopiesCount++;  // Issue with driver and jpg format: multi-page driver may be requesting the same page form the API

                                            TwainJpegEncoderSettings jpegEncoderSettings = new TwainJpegEncoderSettings();
                                            jpegEncoderSettings.JpegQuality = deviceSettings.JpegQuality;
                                            imageEncoderSettings = jpegEncoderSettings;
                                        }
                                        else if (deviceSettings.DataSourceCompression.Equals("JPG(in TIFF)"))
                                        {
                                            fileFormat = "tif";
                                            TwainTiffEncoderSettings tiffEncoderSettings = new TwainTiffEncoderSettings();
                                            tiffEncoderSettings.JpegQuality = deviceSettings.JpegQuality;
                                            tiffEncoderSettings.TiffCompression = TiffCompression.JpegYCbCr;
                                            tiffEncoderSettings.TiffMultiPage = true;
                                            imageEncoderSettings = tiffEncoderSettings;
                                        }
                                        else if (deviceSettings.DataSourceCompression.Equals("NONE"))
                                        {
                                            fileFormat = "tif";
                                            TwainTiffEncoderSettings tiffEncoderSettings = new TwainTiffEncoderSettings();
                                            tiffEncoderSettings.JpegQuality = deviceSettings.JpegQuality;
                                            tiffEncoderSettings.TiffCompression = TiffCompression.Lzw;
                                            tiffEncoderSettings.TiffMultiPage = true;
                                            imageEncoderSettings = tiffEncoderSettings;
                                        }
                                    }
                                    DaldeRex.TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> fileFormat: " + fileFormat, DaldeRex.LogLevel.INFO, true);
                                }
                                else
                                {
                                    // With an explicit format the extension is the format itself,
                                    // and the encoder is chosen by format and pixel type below.
                                    fileFormat = deviceSettings.Format;

                                    if (deviceSettings.Format.Equals("jpg"))
                                    {
                                        // Same per-page numbering as in the Auto jpg branch, so
                                        // pages go to Image01.jpg, Image02.jpg and so on.
                                        scannedCopiesCount++; // Issue with driver and jpg format: multi-page driver may be requesting the same page form the API

                                        TwainJpegEncoderSettings jpegEncoderSettings = new TwainJpegEncoderSettings();
                                        jpegEncoderSettings.JpegQuality = deviceSettings.JpegQuality;
                                        imageEncoderSettings = jpegEncoderSettings;
                                        DaldeRex.TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> using jpeg encoder", DaldeRex.LogLevel.INFO, true);
                                    }
                                    else if ((deviceSettings.Format.Equals("tif") || deviceSettings.Format.Equals("pdf")) && currentDevice.AcquiredImage.ImageInfo.PixelType == PixelType.BlackAndWhite)
                                    {
                                        if (deviceSettings.Format.Equals("pdf"))
                                        {
                                            //PDF - BitonalToCCITT Compression
                                            TwainPdfEncoderSettings encoderSettings = new TwainPdfEncoderSettings();
                                            encoderSettings.PdfImageCompression = PdfImageCompression.CcittGroup4;
                                            encoderSettings.PdfDocumentInfo.Creator = "QuaroRio TSScan";
                                            encoderSettings.PdfMultiPage = true;
                                            encoderSettings.JpegQuality = deviceSettings.JpegQuality;
                                            imageEncoderSettings = encoderSettings;
                                            DaldeRex.TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> using pdf encoder", DaldeRex.LogLevel.INFO, true);
                                        }
                                        else
                                        {
                                            //TIF - ccitt4 compression
                                            TwainTiffEncoderSettings tiffEncoderSettings = new TwainTiffEncoderSettings();
                                            tiffEncoderSettings.TiffCompression = TiffCompression.Group4;
                                            tiffEncoderSettings.TiffMultiPage = true;
                                            tiffEncoderSettings.JpegQuality = deviceSettings.JpegQuality;
                                            imageEncoderSettings = tiffEncoderSettings;
                                            DaldeRex.TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> using tif encoder", DaldeRex.LogLevel.INFO, true);
                                        }
                                    }
                                    else if (deviceSettings.Format.Equals("pdf"))
                                    {
                                        // Non-bitonal pdf pages take their compression from the
                                        // device settings rather than a fixed value.
                                        TwainPdfEncoderSettings encoderSettings = new TwainPdfEncoderSettings();
                                        encoderSettings.PdfImageCompression = deviceSettings.GetPdfImageCompression();
                                        encoderSettings.PdfDocumentInfo.Creator = "QuaroRio TSScan";
                                        encoderSettings.PdfMultiPage = true;
                                        encoderSettings.JpegQuality = deviceSettings.JpegQuality;
                                        imageEncoderSettings = encoderSettings;
                                        DaldeRex.TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> using pdf encoder", DaldeRex.LogLevel.INFO, true);
                                    }
                                    else if (deviceSettings.Format.Equals("tif"))
                                    {
                                        // Non-bitonal tif pages take their compression from the
                                        // device settings.
                                        TwainTiffEncoderSettings tiffEncoderSettings = new TwainTiffEncoderSettings();
                                        tiffEncoderSettings.TiffCompression = deviceSettings.GetTiffCompression();
                                        tiffEncoderSettings.TiffMultiPage = true;
                                        tiffEncoderSettings.JpegQuality = deviceSettings.JpegQuality;
                                        imageEncoderSettings = tiffEncoderSettings;
                                        DaldeRex.TWLog.Instance.Debug("Engine 3 -> ImageAcquired -> using tif encoder (1) -> " + tiffEncoderSettings.TiffCompression, DaldeRex.LogLevel.INFO, true);
                                    }
                                }


                                outputFilePath = directoryForImages;
                                // The name embeds the copy count and the configured format, e.g.
                                // count 2 with format "Auto" gives "Image02.Auto", fixed up by
                                // ChangeExtension below; for tif and pdf the count stays 0, so all
                                // pages target one path with a multi-page encoder.
                                filePath = System.IO.Path.Combine(outputFilePath, ("Image0" + scannedCopiesCount.ToString() + "." + deviceSettings.Format));

                                //Skip blank page 
                                bool isBlank = false;
                                // Blank detection runs only when SkipIfBlank is set; otherwise
                                // every page counts as non-blank.
                                if (deviceSettings.SkipIfBlank)
                                {
                                    isBlank = currentDevice.AcquiredImage.IsBlank(0.02f);
                                }

                                // A blank page is dropped unless nothing has been saved yet, so at
                                // least the first page is always written.
                                if (!isBlank || imageCounter == 0)
                                {
                                    imageCounter++;
                                    // Swaps the configured extension for the real one, e.g.
                                    // "Image02.Auto" becomes "Image02.jpg".
                                    filePath = System.IO.Path.ChangeExtension(filePath, fileFormat);
                                    // Cleanup runs only without the scanner UI, in the order
                                    // despeckle, deskew, then border detection.
                                    if (deviceSettings.AutoCrop && !deviceSettings.ShowUI)
                                    {
                                        currentDevice.AcquiredImage.Despeckle(8, 25, 30, 400);
                                        currentDevice.AcquiredImage.Deskew(BorderColor.AutoDetect, 5, 5);
                                        currentDevice.AcquiredImage.DetectBorder(5);
                                    }

                                    if( deviceSettings.Invert)
                                        currentDevice.AcquiredImage.Invert();
                                    
                                    // The encoder settings chosen above decide the file format;
                                    // status info 0 marks that a page was written during the scan.
                                    currentDevice.AcquiredImage.Save(filePath, imageEncoderSettings);
                                    status.IniWriteValue("status", "info", "0");

                                }
                                // Runs for saved and skipped pages alike, so the acquired image is
                                // released before the next AcquireModal call; the progress counter
                                // restarts for the next page.
                                currentDevice.AcquiredImage.Dispose();
                                imageAcquiringProgress = 0;
                                break;
                            // Records completion (info 1), the last file path and the copy count,
                            // and stores this device as the last scanner used; it does not stop
                            // the outer loop.
                            case AcquireModalState.ScanCompleted:
                                // The scanning process has been completed
                                status.IniWriteValue("status", "info", "1");
                                status.IniWriteValue("status", "filename", filePath);
                                status.IniWriteValue("status", "copies", scannedCopiesCount.ToString());
                                imageAcquiringProgress = 0;
                                scanners.IniWriteValue("Scanners", "Last", currentDevice.Info.ProductName);
                                break;
                            // Cancel writes info 2 and ends the outer loop after this session.
                            case AcquireModalState.ScanCanceled:
                                DaldeRex.TWLog.Instance.Debug("Engine 3 -> ScanCanceled", DaldeRex.LogLevel.INFO, true);
                                status.IniWriteValue("status", "info", "2");
                                status.IniWriteValue("status", "copies", scannedCopiesCount.ToString());
                                stopScanningRequested = true;
                                break;
                            // A completed scan keeps its info 1; any other state at UI close is
                            // turned into 2.
                            case AcquireModalState.UserInterfaceClosed:
                                DaldeRex.TWLog.Instance.Debug("Engine 3 -> UserInterfaceClosed", DaldeRex.LogLevel.INFO, true);
                                string scanInfo = status.IniReadValue("status", "info", "");
                                if (!scanInfo.Equals("1"))
                                {
                                    status.IniWriteValue("status", "info", "2");
                                }
                                break;
                            // Failure writes info 3 and ends the outer loop after this session.
                            case AcquireModalState.ScanFailed:
                                DaldeRex.TWLog.Instance.Debug("Engine 3 -> ScanFailed", DaldeRex.LogLevel.INFO, true);
                                status.IniWriteValue("status", "info", "3");
                                status.IniWriteValue("status", "copies", scannedCopiesCount.ToString());
                                stopScanningRequested = true;
                                break;
                        }
                    }
                    while (acquireModalState != AcquireModalState.None);

                    // Reached only when Ask or DSAsk allowed another pass; answering No ends the
                    // outer loop, Yes starts a new session.
                    if (!stopScanningRequested)
                    {
                     
                        DialogResult questionResult = TSScan_Server.TopMostMessageBox.Show("Would you like to scan more pages?", "TSScan Question", MessageBoxButtons.YesNo);

                        if (questionResult == DialogResult.No)
                        {
                            stopScanningRequested = true;
                        }
                    }
                    
                }
                while(!stopScanningRequested);

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception ends the whole scan: the message is logged, stored under "error",
                // and info is set to 3.
                DaldeRex.TWLog.Instance.Debug("Exception while scanning. Message: " + ex.Message + Environment.NewLine + "Stack trace: " + ex.StackTrace, DaldeRex.LogLevel.INFO, true);
                status.IniWriteValue("status", "error", ex.Message);
                status.IniWriteValue("status", "info", "3");
            }
            finally
            {
                // Closes the device before the device manager, skipping either one that was never
                // created or is already closed.
                if (currentDevice != null && currentDevice.State != DeviceState.Closed)
                {
                    currentDevice.Close();
                }

                if (deviceManager != null && deviceManager.State != DeviceManagerState.Closed)
                {
                    deviceManager.Close();
                }
            }
        }

        /// <summary>
        /// Forwards progress to the UI only while the reported value exceeds the counter, raising
        /// the counter by 5 per forward. Example from 0: events 3, 4, 6, 7 forward 3 (counter 5),
        /// skip 4, forward 6 (counter 10), skip 7. DoEvents then lets the window process messages
        /// during the modal acquisition.
        /// </summary>
        private void CurrentDevice_ImageAcquiringProgress(object sender, ImageAcquiringProgressEventArgs e)
        {
            if (e.Progress > imageAcquiringProgress)
            {
                imageAcquiringProgress = imageAcquiringProgress + 5;
                TwainConsoleDemo.Functions.ScanningUpdate(e.Progress.ToString());
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Returns the product names of all devices in collection order; on an exception it shows a
        /// warning and returns whatever names were gathered, possibly none.
        /// </summary>
        public List<string> GetScannerList()
        {
            List<string> scannerList = new List<string>();
            DeviceManager deviceManager = null;

            try
            {
                #region DeviceManager
                deviceManager = new DeviceManager();
                deviceManager.Open();

                DeviceCollection devices = deviceManager.Devices;
                for (int i = 0; i < devices.Count; i++)
                {
                    scannerList.Add(devices[i].Info.ProductName);
                }
                #endregion
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Exception while retrieving scanner list. Message: " + ex.Message, "TSScan Client - Engine 3", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                if (deviceManager != null && deviceManager.State != DeviceManagerState.Closed)
                {
                    deviceManager.Close();
                }
            }

            return scannerList;
        }

        /// <summary>
        /// Returns the device's supported page sizes as text, each followed by '!', with the
        /// current size first and not repeated, e.g. current A4 with supported Letter, A4, A5 gives
        /// "A4!Letter!A5!".
        /// </summary>
        public string GetScannerPageSizes(string scannerName)
        {
            string result = "";
            DeviceManager deviceManager = null;
            Device currentDevice = null;

            try
            {
                deviceManager = new DeviceManager();
                deviceManager.Open();

                // Same '?' to '®' substitution as in Scan, so both methods resolve a name the same
                // way.
                if (scannerName.Contains("?"))
                {
                    scannerName = scannerName.Replace("?", "®");
                }
                currentDevice = deviceManager.Devices.Find(scannerName);

                if (currentDevice.State == DeviceState.Closed)
                    currentDevice.Open();

                result = currentDevice.PageSize + "!";

                // The comparison below skips the current size, which was already put first.
                PageSizeCollection pageSizes = currentDevice.GetSupportedPageSizes();
                foreach (PageSize pageSize in pageSizes)
                {
                    if (pageSize != currentDevice.PageSize)
                        result = result + pageSize + "!";
                }
            }
            catch (Exception ex)
            {
                // On any exception the warning is shown and the result keeps what was built so
                // far, empty if the failure came before the first append.
                System.Windows.Forms.MessageBox.Show("Exception retrieving scanner settiong. Message: " + ex.Message, "TSScan Client - Engine 3", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                if (currentDevice != null && currentDevice.State != DeviceState.Closed)
                {
                    currentDevice.Close();
                }

                if (deviceManager != null && deviceManager.State != DeviceManagerState.Closed)
                {
                    deviceManager.Close();
                }
            }

            return result;
        }

    }
}
