/*
 * Console entry point that runs one job chosen by command-line words. "scan" copies stored
 * ScanOptions into a DeviceSettings and hands it to VintasoftBridge.Scan. "savescanners" writes
 * the detected scanner list into Scanners.ini. "pagesizes" writes the selected scanner's page
 * sizes there. If several words are given, scan takes precedence over savescanners, which takes
 * precedence over pagesizes. Both non-scan jobs finish by writing "0" to the status/info key of
 * ScanStatus.ini.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Imaging;
using Vintasoft.Twain;
using TwainConsoleDemo;

namespace TSScanEngine_v3
{
    class Program
    {
        static void Main(string[] args)
        {
            bool bScan = false;
            bool savescanners = false;
            bool pagesize = false;
            bool getcaps = false;
            // Matching is exact and case-sensitive; unknown arguments are ignored, and repeating
            // one has no further effect.
            foreach (string para in args)
            {
                if (para == ("scan"))
                {
                    bScan = true;
                }
                else if (para == ("savescanners"))
                {
                    savescanners = true;
                }
                else if (para == ("pagesizes"))
                {
                    pagesize = true;
                }
                else if(para == "getcaps")
                {
                    getcaps = true;
                }
            }

            // The folder path is joined to the file names by plain concatenation, so it has to end
            // with a directory separator.
            string appDataFolderPath = TwainConsoleDemo.Functions.profilelocation("");
            DaldeRex.IniFile statusScan = new DaldeRex.IniFile(appDataFolderPath + "ScanStatus.ini");
            DaldeRex.IniFile PreferenceSetting = new DaldeRex.IniFile(appDataFolderPath + "Scanners.ini");
            // Created in every mode, even when no argument matched and nothing else runs.
            TSScanEngine3.VintasoftBridge tsvi = new TSScanEngine3.VintasoftBridge();
            //Started Scan
            if (bScan)
            {
                DaldeRex.TWLog.Instance.Debug("ScanOptions: 1", DaldeRex.LogLevel.INFO, true);
                TwainConsoleDemo.ScanOptions options = new ScanOptions();

                TSScanEngine3.DeviceSettings ss = new TSScanEngine3.DeviceSettings();
                DaldeRex.TWLog.Instance.Debug("ScanOptions: 2", DaldeRex.LogLevel.INFO, true);

                // Every preference is copied one field at a time; a setting added to
                // DeviceSettings has no effect on scanning unless it is also copied here.
                ss.ADF = options.ADF;
                ss.ADFSetup = options.adfsetup;
                ss.Ask = options.Ask;
                ss.AutoBrightness = options.AutoBrightness;
                ss.AutoCrop = options.AutoCrop;
                ss.Brightness = options.Brightness;
                ss.BrightnessSetup = options.brightnesssetup;
                ss.Color = options.Color;
                ss.ColorSetup = options.colorsetup;
                ss.Contrast = options.Contrast;
                ss.ContrastSetup = options.contrastsetup;
                ss.DataSourceCompression = options.DataSourceCompression;
                // Compression and PDFCompression must be set here, because the DeviceSettings
                // compression getters call Equals on them and fail on null.
                ss.Compression = options.Compression;
                ss.PDFCompression = options.PDFCompressionINI;
                ss.DataSourceNoUI = options.Datasourcenoui;
                ss.DSAsk = options.DSAsk;
                ss.Duplex = options.duplex;
                ss.DuplexSetup = options.duplexsetup;
                ss.Format = options.Format;
                ss.Invert = options.Invert;
                ss.PageSize = options.PSize;
                ss.PaperSizeSetup = options.papersizesetup;
                ss.RegionSetup = options.regionsetup;
                ss.RegionSetupDriver = options.regionsetupdriver;
                ss.Resolution = options.Resolution;
                ss.ResolutionSetup = options.resolutionsetup;
                ss.ShowUI = options.ShowUI;
                ss.SkipIfBlank = options.SkipIfBlank;
                ss.Threshold = options.Threshold;
                ss.ThresholdSetup = options.thresholdsetup;
                ss.JpegQuality = options.Quality;
                // Region edges come from the INI as floats and later become X, Y, width and
                // height, in either scaled or raw form depending on the region flags.
                ss.regionTop = options.GetIniScanRegion("top");
                ss.regionBottom = options.GetIniScanRegion("bottom");
                ss.regionLeft = options.GetIniScanRegion("left");
                ss.regionRight = options.GetIniScanRegion("right");
                DaldeRex.TWLog.Instance.Debug("ScanOptions: 3", DaldeRex.LogLevel.INFO, true);
                ss.IsTwain2Compatible = TwainConsoleDemo.Functions.DSM();
                string tempfile = TwainConsoleDemo.Functions.tempfile("");
                DaldeRex.TWLog.Instance.Debug("Scan using scanner: " + options.ScannerName, DaldeRex.LogLevel.INFO, true);
                tsvi.Scan(options.ScannerName, ss, tempfile);
            }
            else if(savescanners)
            {
                List<string> scannerList = tsvi.GetScannerList();
                string lastScanner = PreferenceSetting.IniReadValue("Scanners", "Last", "");
                bool bFound = false;
                // Count is rewritten on each pass, so after the loop it equals the list length:
                // three scanners give Scanner0 to Scanner2 and Count "3". ScannerN keys from an
                // earlier, longer list stay in the file, and Count tells readers how many are
                // current.
                for (int j = 0; j < scannerList.Count; j++)
                {
                    PreferenceSetting.IniWriteValue("Scanners", ("Scanner" + j), scannerList[j]);
                    PreferenceSetting.IniWriteValue("Scanners", ("Count"), (j + 1).ToString());
                    if (bFound == false && scannerList[j] == lastScanner)
                    {
                        bFound = true;
                    }
                }
                // If the remembered scanner is no longer present, Last falls back to the first
                // detected scanner, or to an empty string when none were found.
                if (bFound == false)
                {
                    if(scannerList.Count > 0)
                    {
                        PreferenceSetting.IniWriteValue("Scanners", ("Last"), scannerList[0]);
                    }
                    else
                    {
                        PreferenceSetting.IniWriteValue("Scanners", ("Last"), "");
                    }
                    
                }
                // Needed because the loop writes nothing for an empty list, which would otherwise
                // leave an old Count in place.
                if (scannerList.Count == 0)
                {
                    PreferenceSetting.IniWriteValue("Scanners", ("Count"), "0");
                }
                // Writes "0" to status/info once the list has been saved.
                statusScan.IniWriteValue("status", "info", "0");
            }
            else if(pagesize)
            {
                string scanner = PreferenceSetting.IniReadValue("SelectedScanner", "scanner", "");
                //a stored "?" stands for the ® (registered) sign in the scanner name, so put it back
                if(scanner.Contains("?"))
                {
                    scanner = scanner.Replace("?", "®");
                }
                // The page-size string is stored exactly as the bridge returns it, under the
                // pagesizes key of SelectedScanner.
                string results = tsvi.GetScannerPageSizes(scanner);
                PreferenceSetting.IniWriteValue("SelectedScanner", "pagesizes", results);
                statusScan.IniWriteValue("status", "info", "0");
            }

            
        }
    }
}
