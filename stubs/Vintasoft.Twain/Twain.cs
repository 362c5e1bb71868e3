// Replacement for the Vintasoft.Twain SDK, which no registry here serves: only the members that
// this project calls, written from its callers. It holds none of the SDK maker's licensing.
// The scanners are a plain stand-in for a device: each subfolder of the folder that the
// environment variable TWAIN_DEVICES names is one scanner, named after the subfolder; its files
// other than device.txt, in name order, are the pages it holds; device.txt (name=value lines)
// says what it supports. The image work is handed to Magick.NET.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ImageMagick;

namespace Vintasoft.Twain
{
    /// <summary>TWAIN's pixel types (TWPT_BW 0, TWPT_GRAY 1, TWPT_RGB 2).</summary>
    public enum PixelType { BW = 0, BlackAndWhite = 0, Gray = 1, RGB = 2 }

    /// <summary>Page sizes with TWAIN's numbers (TWSS_*).</summary>
    public enum PageSize
    {
        None = 0, A4 = 1, USLetter = 3, USLegal = 4, A5 = 5, A3 = 11, A6 = 13,
        A0 = 19, A1 = 20, A2 = 21, A7 = 22, A8 = 23, USStatement = 52, BusinessCard = 53
    }

    public enum DeviceState { Closed, Opened }

    public enum DeviceManagerState { Closed, Opened }

    public enum AcquireModalState { None, ImageAcquired, ScanCompleted, ScanCanceled, ScanFailed, UserInterfaceClosed }

    public enum TransferMode { Native }

    public enum DuplexMode { NotSupported, OnePass }

    public enum BorderColor { AutoDetect }

    public class TwainException : Exception
    {
        public TwainException(string message) : base(message) { }
    }

    public class TwainDeviceException : TwainException
    {
        public TwainDeviceException(string message) : base(message) { }
    }

    /// <summary>Only records the registration it is given.</summary>
    public class TwainGlobalSettings
    {
        private string registeredUser, registeredEmail, registrationKey;

        public void Register(string user, string email, string key)
        {
            registeredUser = user;
            registeredEmail = email;
            registrationKey = key;
        }
    }

    public class ImageAcquiringProgressEventArgs : EventArgs
    {
        public ImageAcquiringProgressEventArgs(int progress) { Progress = progress; }

        public int Progress { get; private set; }
    }

    public class Resolution
    {
        public Resolution(float horizontal, float vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        public float Horizontal { get; private set; }
        public float Vertical { get; private set; }
    }

    /// <summary>Values that a device supports for one capability.</summary>
    public class SupportedValues
    {
        private readonly float[] values;

        public SupportedValues(IEnumerable<float> values) { this.values = values.ToArray(); }

        public float[] GetAsFloatArray() { return (float[])values.Clone(); }
    }

    public class PageSizeCollection : List<PageSize>
    {
        public PageSizeCollection(IEnumerable<PageSize> pageSizes) : base(pageSizes) { }
    }

    public class DeviceManager
    {
        private const int RTLD_LAZY = 1, RTLD_DEEPBIND = 8;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string file, int mode);

        /// <summary>
        /// Mono loads native libraries into one global symbol scope, and Magick.NET's carries its
        /// own cairo, fontconfig and glib. So GDI+, which Windows Forms draws with, loads first
        /// and keeps the system's, then Magick.NET's library loads bound to its own.
        /// </summary>
        static DeviceManager()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
                return;
            using (new Bitmap(1, 1)) { }
            string native = "libMagick.Native-Q8-" + (RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "arm64" : "x64") + ".dll.so";
            dlopen(Path.Combine(Path.GetDirectoryName(typeof(DeviceManager).Assembly.Location), native), RTLD_LAZY | RTLD_DEEPBIND);
        }

        public string ApplicationProductName { get; set; }
        public bool IsTwain2Compatible { get; set; }
        public DeviceManagerState State { get; private set; }
        public DeviceCollection Devices { get; private set; }

        public Device DefaultDevice
        {
            get { return Devices.Count > 0 ? Devices[0] : null; }
        }

        public void Open()
        {
            string root = Environment.GetEnvironmentVariable("TWAIN_DEVICES");
            string[] folders = string.IsNullOrEmpty(root) || !Directory.Exists(root) ? new string[0] : Directory.GetDirectories(root);
            Devices = new DeviceCollection(folders.OrderBy(f => f, StringComparer.Ordinal).Select(f => new Device(f)));
            State = DeviceManagerState.Opened;
        }

        public void Close()
        {
            State = DeviceManagerState.Closed;
        }
    }

    public class DeviceCollection : List<Device>
    {
        public DeviceCollection(IEnumerable<Device> devices) : base(devices) { }

        public Device Find(string productName)
        {
            return this.FirstOrDefault(d => d.Info.ProductName == productName);
        }
    }

    public class DeviceInfo
    {
        public string ProductName { get; internal set; }
        public bool IsWIA { get { return false; } }
    }

    public class DocumentFeeder
    {
        private readonly Device device;

        internal DocumentFeeder(Device device) { this.device = device; }

        public bool Enabled { get; set; }
        public bool DuplexEnabled { get; set; }
        public DuplexMode DuplexMode { get; internal set; }
        public bool Loaded { get { return device.HasFeeder && device.PagesLeft > 0; } }
    }

    /// <summary>The frame to scan, in inches: X, Y, Width and Height.</summary>
    public class ImageLayout
    {
        private readonly Device device;
        internal RectangleF? Frame;

        internal ImageLayout(Device device) { this.device = device; }

        /// <summary>The frame set, else the whole of the first page.</summary>
        public RectangleF Get()
        {
            if (Frame.HasValue || device.Pages.Length == 0)
                return Frame ?? RectangleF.Empty;
            MagickImageInfo page = new MagickImageInfo(device.Pages[0]);
            Density density = device.PageDensity(page.Density);
            return new RectangleF(0, 0, (float)(page.Width / density.X), (float)(page.Height / density.Y));
        }

        public void Set(RectangleF frame) { Frame = frame; }

        public void Set(float x, float y, float width, float height) { Set(new RectangleF(x, y, width, height)); }
    }
}
