// Part of the Vintasoft.Twain replacement (see Twain.cs): the stand-in scanner. device.txt may
// give pagesizes (the current one first), resolutions and pixeltypes as comma-separated lists,
// and feeder and duplex as true or false; what it leaves out takes the defaults below.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using ImageMagick;

namespace Vintasoft.Twain
{
    /// <summary>
    /// ShowUI and ShowIndicators are only stored in this stub and nothing reads them; in
    /// Vintasoft.Twain they make the device show its own dialog and its progress indicators while
    /// it scans.
    /// </summary>
    public class Device
    {
        private readonly string folder;
        private readonly Queue<AcquireModalState> pass = new Queue<AcquireModalState>();
        private int nextPage;
        private PageSize[] pageSizes;
        private float[] resolutions;
        private PixelType[] pixelTypes;
        private PageSize pageSize;
        private Resolution resolution;
        private PixelType pixelType;

        internal Device(string folder)
        {
            this.folder = folder;
            Info = new DeviceInfo { ProductName = Path.GetFileName(folder) };
            Pages = Directory.GetFiles(folder).Where(f => Path.GetFileName(f) != "device.txt")
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        internal string[] Pages { get; private set; }
        internal int PagesLeft { get { return Pages.Length - nextPage; } }

        public DeviceInfo Info { get; private set; }
        public DeviceState State { get; private set; }
        public bool ShowUI { get; set; }
        public bool ShowIndicators { get; set; }
        public bool DisableAfterAcquire { get; set; }
        public TransferMode TransferMode { get; set; }
        public int XferCount { get; set; }
        public float Threshold { get; set; }
        public bool HasFeeder { get; private set; }
        public DocumentFeeder DocumentFeeder { get; private set; }
        public ImageLayout ImageLayout { get; private set; }
        public AcquiredImage AcquiredImage { get; private set; }

        public event EventHandler<ImageAcquiringProgressEventArgs> ImageAcquiringProgress;

        public PageSize PageSize
        {
            get { return pageSize; }
            set { pageSize = Supported(pageSizes, value, "page size"); }
        }

        public Resolution Resolution
        {
            get { return resolution; }
            set { Supported(resolutions, value.Horizontal, "resolution"); resolution = value; }
        }

        public PixelType PixelType
        {
            get { return pixelType; }
            set { pixelType = Supported(pixelTypes, value, "pixel type"); }
        }

        /// <summary>Opening reads device.txt, so the device starts from its own settings.</summary>
        public void Open()
        {
            string file = Path.Combine(folder, "device.txt");
            Dictionary<string, string> values = (File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                .Where(l => l.Contains("=")).ToDictionary(l => l.Split('=')[0].Trim().ToLowerInvariant(), l => l.Substring(l.IndexOf('=') + 1).Trim());
            Func<string, string, string[]> list = (name, fallback) =>
                (values.ContainsKey(name) ? values[name] : fallback).Split(',').Select(v => v.Trim()).ToArray();
            pageSizes = list("pagesizes", "USLetter").Select(v => (PageSize)Enum.Parse(typeof(PageSize), v)).ToArray();
            resolutions = list("resolutions", "100,150,200,300,600").Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            pixelTypes = list("pixeltypes", "BW,Gray,RGB").Select(v => (PixelType)Enum.Parse(typeof(PixelType), v)).ToArray();
            HasFeeder = list("feeder", "false")[0] == "true";
            DocumentFeeder = new DocumentFeeder(this) { DuplexMode = list("duplex", "false")[0] == "true" ? DuplexMode.OnePass : DuplexMode.NotSupported };
            ImageLayout = new ImageLayout(this);
            pageSize = pageSizes[0];
            resolution = new Resolution(resolutions[0], resolutions[0]);
            pixelType = pixelTypes[0];
            Threshold = 128;
            XferCount = -1;
            State = DeviceState.Opened;
        }

        public void Close()
        {
            State = DeviceState.Closed;
        }

        public PageSizeCollection GetSupportedPageSizes() { return new PageSizeCollection(pageSizes); }

        public SupportedValues GetSupportedHorizontalResolutions() { return new SupportedValues(resolutions); }

        public SupportedValues GetSupportedThresholdValues() { return new SupportedValues(Enumerable.Range(0, 256).Select(v => (float)v)); }

        public PixelType[] GetSupportedPixelTypes() { return (PixelType[])pixelTypes.Clone(); }

        /// <summary>
        /// One state a call. A pass gives ImageAcquired for each of its pages (with the feeder
        /// enabled the remaining pages up to XferCount, -1 meaning all; else the next page, as from
        /// a flatbed), then ScanCompleted, UserInterfaceClosed and None. A pass with no page left
        /// gives ScanCanceled, and a page that can't be read ScanFailed, each followed by None.
        /// </summary>
        public AcquireModalState AcquireModal()
        {
            if (State != DeviceState.Opened)
                throw new TwainDeviceException("The device is not open.");
            if (pass.Count == 0)
            {
                int count = !DocumentFeeder.Enabled ? Math.Min(1, PagesLeft) : XferCount < 0 ? PagesLeft : Math.Min(XferCount, PagesLeft);
                for (int i = 0; i < count; i++)
                    pass.Enqueue(AcquireModalState.ImageAcquired);
                if (count == 0)
                    pass.Enqueue(AcquireModalState.ScanCanceled);
                else
                {
                    pass.Enqueue(AcquireModalState.ScanCompleted);
                    pass.Enqueue(AcquireModalState.UserInterfaceClosed);
                }
                pass.Enqueue(AcquireModalState.None);
            }
            AcquireModalState state = pass.Dequeue();
            if (state == AcquireModalState.ImageAcquired)
            {
                try
                {
                    AcquiredImage = Acquire(Pages[nextPage++]);
                }
                catch (MagickException)
                {
                    pass.Clear();
                    pass.Enqueue(AcquireModalState.None);
                    return AcquireModalState.ScanFailed;
                }
            }
            return state;
        }

        /// <summary>Brings a page in at the set resolution, cut to the frame, in the pixel type.</summary>
        private AcquiredImage Acquire(string file)
        {
            MagickImage image = new MagickImage(file);
            Progress(25);
            image.Density = PageDensity(image.Density);
            if (image.Density.X != resolution.Horizontal || image.Density.Y != resolution.Vertical)
                image.Resample(resolution.Horizontal, resolution.Vertical);
            Progress(50);
            if (ImageLayout.Frame.HasValue)
            {
                RectangleF frame = ImageLayout.Frame.Value;
                image.Crop(new MagickGeometry((int)(frame.X * resolution.Horizontal), (int)(frame.Y * resolution.Vertical),
                    (uint)(frame.Width * resolution.Horizontal), (uint)(frame.Height * resolution.Vertical)));
                image.ResetPage();
            }
            Progress(75);
            if (pixelType == PixelType.RGB)
            {
                image.ColorType = ColorType.TrueColor;
            }
            else
            {
                image.Grayscale();
                if (pixelType == PixelType.BW)
                {
                    image.Threshold(new Percentage(Threshold * 100 / 255));
                    image.ColorType = ColorType.Bilevel;
                }
                else
                {
                    image.ColorType = ColorType.Grayscale;
                }
            }
            Progress(100);
            return new AcquiredImage(image, pixelType);
        }

        private void Progress(int progress)
        {
            if (ImageAcquiringProgress != null)
                ImageAcquiringProgress(this, new ImageAcquiringProgressEventArgs(progress));
        }

        /// <summary>A page's density in pixels per inch; a page that gives none counts as scanned at the set resolution.</summary>
        internal Density PageDensity(Density density)
        {
            if (density.X <= 0 || density.Y <= 0)
                return new Density(resolution.Horizontal, resolution.Vertical, DensityUnit.PixelsPerInch);
            return density.Units == DensityUnit.PixelsPerCentimeter ? density.ChangeUnits(DensityUnit.PixelsPerInch) : density;
        }

        private static T Supported<T>(T[] supported, T value, string what)
        {
            if (!supported.Contains(value))
                throw new TwainDeviceException("The device does not support the " + what + " " + value + ".");
            return value;
        }
    }
}
