/*
 * Loads scanner settings from ScanOptions.ini in the profile folder that Functions.profilelocation
 * returns, and exposes them as properties of a ScanOptions object. The constructor reads every key
 * of the "scanoptions" section once and compares it with fixed, case-sensitive literals. Empty or
 * unmatched values leave the field defaults in place. The public *setup flags record which options
 * the file set explicitly, so callers can tell a configured value from a default. The scan-region
 * methods do not use the constructor's results: they reread the left/top/right/bottom keys through
 * the same IniFile held in ini each time they are called.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using TwainConsoleDemo;
using DaldeRex;
using Vintasoft.Twain;

namespace TwainConsoleDemo
{
    /// <summary>
    /// Each instance holds one snapshot of the ini file taken at construction, apart from
    /// _Resolution, which is static and so shared by all instances. The setters on Ask, Quality,
    /// Format, Threshold and the other writable properties change only this in-memory copy.
    /// </summary>
    public class ScanOptions
    {
        /// <summary>
        /// The setup flags start false and are set true only by the constructor or the page-size
        /// helpers, when the matching ini key held a recognised value.
        /// </summary>
        public bool adfsetup = false;
        public bool colorsetup = false;
        public bool duplexsetup = false;
        public bool resolutionsetup = false;
        public bool papersizesetup = false;
        public bool brightnesssetup = false;
        public bool contrastsetup = false;
        public bool regionsetup = false;
        public bool regionsetupdriver = false;
        public bool thresholdsetup = false;
        private IniFile ini;
        private RectangleF _ScanRegion;  //Normal a literal 0,0,0,0 except for the case where we use scan regions
        private bool _Datasourcenoui = false; //Normal a false except for the case where we want to scan without the GUI of the scanner
        private bool _Logging = false; //Normal is false except for the case where we want extensive logging
        /// <summary>
        /// Because this field is static, each new ScanOptions overwrites it for every existing
        /// instance. The constructor also writes it directly as the out target of Int32.TryParse.
        /// </summary>
        public static int _Resolution = 300;//Normal 300 for increase scan speed, only in the case we make other resolutions selectable this will be 300 or higher
        private bool _Scan = false; //normal is false except for the case of the AIS Server
        private bool _Ask = false; //normal is false. Except for when the webservice needs to ask for scanoptions
        private bool _DSAsk = false; //normal is false. Except for when the webservice needs to ask for datasource
        private bool _OCR = false; //Normal is false. Except when we want to get some extra output to do OCR.
        private string _compression = "";
        private string _PDFcompression = "";
        private string _DataSourceCompression = "";
        private int _Brightness = 0;
        private int _EZBrightness = 0;
        private int _EZContrast = 0;
        private int _Quality = 60;
        private int _EZPageSize = 3;
        private PageSize _PSize = PageSize.USLetter;
        /// <summary>
        /// No shown code assigns this field after its initializer, so EZTiffCompression always
        /// returns this value.
        /// </summary>
        private int _EZTiffCompression = 100; //100 is CCITTFAX4 default
        private string _ScannerName = "";
        private string _ADF = "Flatbed";
        private bool _Progress = false;
        public bool _Deskew = false;
        public bool _Crop = false;
        public bool _Invert = false;
        private bool _ShowUI = false;
        private string _Filename = "";
        private string _Format = "Auto";
        private string _RawPageSizeName = "Automatic";
        private bool _SkipIfBlank = false;
        private bool _duplex = false;
        private bool _AutoBrightness = false;
        private bool _AutoCrop = false;
        private int _Threshold = 128;
        private PixelType _Color = PixelType.BW;
        private int _EZColor = 1;  // gray
        private string _ResolutionName = "";
        

        /// <summary>
        /// Every read passes "" as the default, so a missing key and an empty key behave the same
        /// way. Unrecognised text is ignored silently rather than rejected.
        /// </summary>
        public ScanOptions()
        {

            string profilelocation;
            profilelocation = Functions.profilelocation("");
          
            ini = new IniFile(profilelocation + @"ScanOptions.ini");

            //ScanOptions Section
            string scan = ini.IniReadValue("scanoptions", "scan", "");
            // Only the exact lowercase literal "true" enables scanning. Values such as "True" or
            // "1" leave it false.
            if (scan == "true") { _Scan = true; }

            string adf = ini.IniReadValue("scanoptions", "adf", "");
            // Any non-empty text is taken verbatim as the feeder choice, without validation. The
            // flatbed default applies only when the key is empty or missing.
            if (adf != "") { _ADF = adf; adfsetup = true; }

            string color = ini.IniReadValue("scanoptions", "color", "");
            // Each branch keeps the PixelType and the numeric colour code in step: Black/White
            // gives BW and 0, Color gives RGB and 2, Mono gives Gray and 1. Any other text leaves
            // both field defaults and colorsetup false.
            if (color == "Black/White") { _Color = PixelType.BW; _EZColor = 0; colorsetup = true; }
            else if (color == "Color") { _Color = PixelType.RGB; _EZColor = 2; colorsetup = true; }
            else if (color == "Mono") { _EZColor = 1; _Color = PixelType.Gray;  colorsetup = true; }
            
            string duplex = ini.IniReadValue("scanoptions", "duplex", "");
            if (duplex == "duplex") { _duplex = true; duplexsetup = true; }

            string resolution = ini.IniReadValue("scanoptions", "resolution", "");
            // The raw text is kept even when it is not a number, so ResolutionName can differ from
            // Resolution. For example, "600dpi" is stored as the name while Resolution falls back
            // to 300.
            _ResolutionName = resolution;
            // On failure TryParse writes 0 into _Resolution, which is why the else branch must
            // restore 300 afterwards.
            Boolean res = Int32.TryParse(resolution, out _Resolution);
            if (res == true) { resolutionsetup = true; }
            else { resolutionsetup = false; _Resolution = 300; } 

            _ScannerName = ini.IniReadValue("scanoptions", "scanner", "");

            string quality = ini.IniReadValue("scanoptions", "quality", "");
            // TryParse zeroes _Quality when it fails, so the reset to 60 is needed to keep the
            // default. Unlike resolution, there is no setup flag for quality.
            Boolean qual = Int32.TryParse(quality, out _Quality);
            if (qual == false) { _Quality = 60; }

            string localdialog = ini.IniReadValue("scanoptions", "localdialog", "");
            if (localdialog == "UIShow") { _ShowUI = true; }

            string progress = ini.IniReadValue("scanoptions", "progress", "");
            if (progress == "ProgressShow"){ _Progress = true; }

            string format = ini.IniReadValue("scanoptions", "format", "");
            // An empty format becomes "Auto". Any other text is stored unchecked for the scanning
            // code to interpret.
            if (format == "") { _Format = "Auto"; }
            else { _Format = format; }

            string tifCompression = ini.IniReadValue("scanoptions", "compression", "");
            _compression = tifCompression;

            _Filename = ini.IniReadValue("scanoptions", "filename", "");

            string brightness = ini.IniReadValue("scanoptions", "brightness", "");
            // A parsed value b is stored on two scales. EZBrightness is b*10-1000 and Brightness
            // is b-100, so an ini value of 100 gives 0 and 0, 150 gives 500 and 50, and 0 gives
            // -1000 and -100.
            Boolean bright = Int32.TryParse(brightness, out _Brightness);
            if (bright == false){ _Brightness = 0; }
            else
            {
                _EZBrightness = _Brightness * 10 - 1000;
                _Brightness = _Brightness - 100;
                brightnesssetup = true;
            }


            string threshold = ini.IniReadValue("scanoptions", "threshold", "");
            // The threshold is stored exactly as read, with no range check. A non-numeric value
            // restores 128, because TryParse has already set the field to 0.
            Boolean thresh = Int32.TryParse(threshold, out _Threshold);
            if (thresh == false) { _Threshold = 128; }
            else
            {
                thresholdsetup = true;
            }


            string contrast = ini.IniReadValue("scanoptions", "contrast", "");
            // _Contrast is declared at the end of the class, but its initializer runs before this
            // constructor body. Scaling matches brightness: ini 120 gives EZContrast 200 and
            // Contrast 20.
            Boolean cont = Int32.TryParse(contrast, out _Contrast);
            if (cont == false){ _Contrast = 0; }
            else
            {
                _EZContrast = _Contrast * 10 - 1000;
                _Contrast = _Contrast - 100;
                contrastsetup = true;
            }
            

            string pagesize = ini.IniReadValue("scanoptions", "size", "");

            // CheckPagesize must run first. It sets _PSize from the enum names, then
            // EZCheckPagesize maps the same text to a numeric page code. Both can set
            // papersizesetup.
            CheckPagesize(pagesize);
            // This assignment always replaces the field default of 3, so an empty or unknown size
            // name ends up as 0, not the US Letter default.
            _EZPageSize = EZCheckPagesize(pagesize);
            // The raw size text is kept for callers, including the special values "Automatic" and
            // "Auto Crop".
            _RawPageSizeName = pagesize;
            string PDFcompression = ini.IniReadValue("scanoptions", "PDFCompression", "");
            _PDFcompression = PDFcompression;

            string ask = ini.IniReadValue("scanoptions", "ask", "");
            if (ask == "ask") { _Ask = true; }

            string DSAsk = ini.IniReadValue("scanoptions", "DSAsk", "");
            if (DSAsk == "ask") { _DSAsk = true; }

            string OCR = ini.IniReadValue("scanoptions", "OCR", "");
            if(OCR == "OCR") { _OCR = true; }

            string deskew = ini.IniReadValue("scanoptions", "deskew", "");
            if (deskew == "deskew") { _Deskew = true; }

            string crop = ini.IniReadValue("scanoptions", "crop", "");
            if (crop == "crop") { _Crop = true; }

            string invert = ini.IniReadValue("scanoptions", "invert", "");
            if (invert == "invert") { _Invert = true; }

            string autobright = ini.IniReadValue("scanoptions", "autobright", "");
            if (autobright == "autobright") { _AutoBrightness = true; }

            string region = ini.IniReadValue("scanoptions", "region", "");
            if (region == "true") { regionsetup = true; }

            string regiondriver = ini.IniReadValue("scanoptions", "regiondriver", "");
            if (regiondriver == "true") { regionsetupdriver = true; }
            

            // The text is exposed unparsed through DataSourceCompression. Unlike "compression" and
            // "PDFCompression", it has its own property name.
            _DataSourceCompression = ini.IniReadValue("scanoptions", "DataSourceCompression", "");

            string datasourcenoui = ini.IniReadValue("scanoptions", "datasourcenoui", "");
            if (datasourcenoui == "true") { _Datasourcenoui = true; }

            string logging = ini.IniReadValue("scanoptions", "logging", "");
            if (logging == "logging") { _Logging = true; }

            string skipifblank = ini.IniReadValue("scanoptions", "skipifblank", "");
            // Only the literal "skip" enables blank-page skipping. The public setter lets a caller
            // change it later without touching the file.
            if (skipifblank == "skip") { _SkipIfBlank = true; }

        }

        /// <summary>
        /// Nothing in the shown code assigns _ScanRegion, so this returns the value the field holds
        /// from construction.
        /// </summary>
        public RectangleF ScanRegion
        {
            get { return _ScanRegion; }
        }

        public bool Datasourcenoui
        {
            get { return _Datasourcenoui; }
        }

        public bool Logging
        {
            get { return _Logging; }
        }

        public bool Scan
        {
            get { return _Scan; }
        }
        /// <summary>
        /// This is writable so a caller can switch the ask behaviour at run time. The ini file is
        /// not updated.
        /// </summary>
        public bool Ask
        {
            get { return _Ask; }
            set { _Ask = value; }
        }

        public bool DSAsk
        {
            get { return _DSAsk; }
        }

        public bool OCR
        {
            get { return _OCR; }
        }

        public int Quality
        {
            get { return _Quality; }
            set { _Quality = value; }
        }
        public string DataSourceCompression
        {
            get { return _DataSourceCompression; }
        }

        public PageSize PSize
        {
            get { return _PSize; }
        }

        public int EZTiffCompression
        {
            get{ return _EZTiffCompression; }
        }

        public string ScannerName
        {
            get { return _ScannerName; }
        }
        public string ADF
        {
            get{ return _ADF; }
        }

        public string Filename
        {
            get { return _Filename; }
        }

        public string Format
        {
            get { return _Format; }
            set { _Format = value; }
        }

        public int Brightness
        {
            get { return _Brightness; }
        }

        public int EZBrightness
        {
            get { return _EZBrightness; }
        }

        public int EZContrast
        {
            get { return _EZContrast; }
        }

        public int EZPageSize
        {
            get { return _EZPageSize; }
        }

        public string RawPageSizeName
        {
            get { return _RawPageSizeName; }
            set { _RawPageSizeName = value; }
        }

        public int Threshold
        {
            get { return _Threshold; }
            set { _Threshold = value; }
        }
        public int Contrast
        {
            get{ return _Contrast; }
        }

        public bool Progress
        {
            get{ return _Progress; }
        }

        public bool Deskew
        {
            get { return _Deskew; }
        }
        public bool Crop
        {
            get { return _Crop; }
        }
        public bool Invert
        {
            get { return _Invert; }
        }
        public bool ShowUI
        {
            get{ return _ShowUI; }
        }
        public bool SkipIfBlank
        {
            get { return _SkipIfBlank; }
            set { _SkipIfBlank = value; }
        }
        public bool duplex
        {
            get { return _duplex; }
            set { _duplex = value; }
        }

        public bool AutoBrightness
        {
            get{ return _AutoBrightness; }
        }

        public bool AutoCrop
        {
            get { return _AutoCrop; }
        }

        public int Resolution
        {
            get { return _Resolution; }
        }

        public string ResolutionName
        {
            get { return _ResolutionName; }
            set { _ResolutionName = value; }
        }

        public PixelType Color
        {
            get { return _Color; }
            set { _Color = value; }
        }

        public int EZColor
        {
            get { return _EZColor; }
        }

        public string Compression
        {
            get { return _compression; }
        }
        public string PDFCompressionINI
        {
            get{ return _PDFcompression; }
        }

      

        /// <summary>
        /// Matching is exact and case-sensitive against each PageSize enum name. "Automatic" and
        /// "Auto Crop" leave the loop on its first pass, and "Auto Crop" also turns on AutoCrop. If
        /// no name matches, _PSize stays US Letter and papersizesetup stays unchanged.
        /// </summary>
        private void CheckPagesize(string pagesize)
        {
            foreach (PageSize pageSizeValue in Enum.GetValues(typeof(PageSize)))
            {
                if (pagesize == "Automatic") { papersizesetup = false; break; }
                else if (pagesize == "Auto Crop") { papersizesetup = false; _AutoCrop = true; break; }
                else if (pagesize == pageSizeValue.ToString()) { _PSize = pageSizeValue; papersizesetup = true; break; }
            }
        }

        /// <summary>
        /// The special-name checks repeat those in CheckPagesize, so papersizesetup and _AutoCrop
        /// end the same whichever helper runs last. The code lookup is an exact, case-sensitive
        /// string match. "None", "Automatic", "Auto Crop" and any unlisted name all return 0.
        /// </summary>
        private int EZCheckPagesize(string pagesize)
        {
            if(pagesize == "Automatic"){papersizesetup = false;}
            else if (pagesize == "Auto Crop") { papersizesetup = false; _AutoCrop = true;}
            if(pagesize == "None"){return 0;}
            else if (pagesize == "USLEGAL") { return 4; }
            else if (pagesize == "USLETTER") { return 3; }
            else if (pagesize == "A0") { return 19; }
            else if (pagesize == "A1") { return 20; }
            else if (pagesize == "A2") { return 21; }
            else if (pagesize == "A3") { return 11; }
            else if (pagesize == "A4") { return 1; }
            else if (pagesize == "A5") { return 5; }
            else if (pagesize == "A6") { return 13; }
            else if (pagesize == "A7") { return 22; }
            else if (pagesize == "A8") { return 23; }
            else if (pagesize == "BUSINESSCARD") { return 53; }
            else if (pagesize == "USSTATEMENT") { return 52; }
            else{ return 0;}
        }

        /// <summary>
        /// Returns the raw ini coordinates without scaling, unlike GetScanRegion. The right and
        /// bottom values are passed as the RectangleF's third and fourth arguments, which are its
        /// width and height. An empty or non-numeric key makes Single.Parse throw, and no exception
        /// is caught here.
        /// </summary>
        public RectangleF GetScanregionDriver()
        {
            // Dots are turned into commas because the values are parsed with nl-NL number
            // formatting, where the comma is the decimal separator. The value is then cut to five
            // characters, so "12.3456" becomes "12,34" and parses as 12.34.
            string Left = ini.IniReadValue("scanoptions", "left", "").Replace(".", ",");
            if (Left.Length > 5)
            {
                Left = Left.Substring(0, 5);
            }
            string Top = ini.IniReadValue("scanoptions", "top", "").Replace(".", ",");
            if (Top.Length > 5)
            {
                Top = Top.Substring(0, 5);
            }
            string Right = ini.IniReadValue("scanoptions", "right", "").Replace(".", ",");
            if (Right.Length > 5)
            {
                Right = Right.Substring(0, 5);
            }
            string Bottom = ini.IniReadValue("scanoptions", "bottom", "").Replace(".", ",");
            if (Bottom.Length > 5)
            {
                Bottom = Bottom.Substring(0, 5);
            }

            Single left = Single.Parse(Left, new System.Globalization.CultureInfo("nl-NL").NumberFormat);
            Single top = Single.Parse(Top, new System.Globalization.CultureInfo("nl-NL").NumberFormat);
            Single right = Single.Parse(Right, new System.Globalization.CultureInfo("nl-NL").NumberFormat);
            Single bottom = Single.Parse(Bottom, new System.Globalization.CultureInfo("nl-NL").NumberFormat);
            return new RectangleF(left, top, right, bottom);
        }

        /// <summary>
        /// Reads and parses a single coordinate on demand. An unknown position name or an empty key
        /// returns 0 rather than throwing, but non-numeric text still makes Single.Parse throw.
        /// </summary>
        public float GetIniScanRegion(string position)
        {
            switch (position)
            {
                case "top":
                    // The same dot-to-comma and five-character truncation as the other region
                    // readers is applied. Any change to that rule has to be made in all four cases
                    // and in both other region methods.
                    string Top = ini.IniReadValue("scanoptions", "top", "").Replace(".", ",");
                    if (Top.Length > 5)
                    {
                        Top = Top.Substring(0, 5);
                    }
                    if(Top.Length == 0)
                    {
                        return 0;
                    }
                    return Single.Parse(Top, new System.Globalization.CultureInfo("nl-NL").NumberFormat);

                case "bottom":
                    string Bottom = ini.IniReadValue("scanoptions", "bottom", "").Replace(".", ",");
                    if (Bottom.Length > 5)
                    {
                        Bottom = Bottom.Substring(0, 5);
                    }
                    if (Bottom.Length == 0)
                    {
                        return 0;
                    }
                    return Single.Parse(Bottom, new System.Globalization.CultureInfo("nl-NL").NumberFormat);

                case "left":
                    string Left = ini.IniReadValue("scanoptions", "left", "").Replace(".", ",");
                    if (Left.Length > 5)
                    {
                        Left = Left.Substring(0, 5);
                    }
                    if (Left.Length == 0)
                    {
                        return 0;
                    }
                    return Single.Parse(Left, new System.Globalization.CultureInfo("nl-NL").NumberFormat);

                case "right":
                    string Right = ini.IniReadValue("scanoptions", "right", "").Replace(".", ",");
                    if (Right.Length > 5)
                    {
                        Right = Right.Substring(0, 5);
                    }
                    if (Right.Length == 0)
                    {
                        return 0;
                    }
                    return Single.Parse(Right, new System.Globalization.CultureInfo("nl-NL").NumberFormat);

                default: return 0;
            }
        }



        /// <summary>
        /// Converts the ini coordinates into the coordinate space of layout by multiplying x values
        /// by layout.Right/216 and y values by layout.Bottom/279. Any parse failure, including an
        /// empty key, is logged and gives an all-zero rectangle instead of an exception.
        /// </summary>
        public RectangleF GetScanRegion(RectangleF layout)
        {
            try
            {
                Single Left = 0;
                Single Top = 0;
                Single Right = 0;
                Single Bottom = 0;

                string left = ini.IniReadValue("scanoptions", "left", "").Replace(".", ",");
                if (left.Length > 5)
                {
                    left = left.Substring(0, 5);
                }
                string top = ini.IniReadValue("scanoptions", "top", "").Replace(".", ",");
                if (top.Length > 5)
                {
                    top = top.Substring(0, 5);
                }
                string right = ini.IniReadValue("scanoptions", "right", "").Replace(".", ",");
                if (right.Length > 5)
                {
                    right = right.Substring(0, 5);
                }
                string bottom = ini.IniReadValue("scanoptions", "bottom", "").Replace(".", ",");
                if (bottom.Length > 5)
                {
                    bottom = bottom.Substring(0, 5);
                }

                // These divisors are computed in float arithmetic. For layout.Right 432, xdivide
                // is 0.5, so an ini left of 10 becomes 20. A zero width gives an infinite divisor,
                // which turns every x value into 0 without throwing.
                Single xdivide = 216 / layout.Right;
                // For layout.Bottom 558, ydivide is 0.5, so an ini top of 25 becomes 50.
                Single ydivide = 279 / layout.Bottom;

                Left = Single.Parse(left, new System.Globalization.CultureInfo("nl-NL").NumberFormat) / xdivide;
                Top = Single.Parse(top, new System.Globalization.CultureInfo("nl-NL").NumberFormat) / ydivide;
                Right = Single.Parse(right, new System.Globalization.CultureInfo("nl-NL").NumberFormat) / xdivide;
                Bottom = Single.Parse(bottom, new System.Globalization.CultureInfo("nl-NL").NumberFormat) / ydivide;

                // As in GetScanregionDriver, the scaled right and bottom are passed as the
                // rectangle's width and height arguments.
                return new RectangleF(Left, Top, Right, Bottom);
            }
            catch (Exception ex)
            {
                // The error is logged together with the configured scanner name, and the empty
                // rectangle lets the caller continue without a region.
                Functions.log(ex.Message, "Scan region Calc", ScannerName, ""); return new RectangleF(0,0,0,0);
            }
        }

        /// <summary>
        /// This field initializer runs before the constructor body despite its position in the
        /// class, so the contrast parsing in the constructor overwrites this 0.
        /// </summary>
        private int _Contrast=0;

    }
}
