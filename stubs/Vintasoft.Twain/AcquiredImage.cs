// Part of the Vintasoft.Twain replacement (see Twain.cs): the page that a device brought in, and
// its saving, handed to Magick.NET.
using System.Collections.Generic;
using System.IO;
using ImageMagick;
using ImageMagick.Formats;
using Vintasoft.Twain.ImageEncoders;

namespace Vintasoft.Twain
{
    public class ImageInfo
    {
        public PixelType PixelType { get; internal set; }
    }

    public class AcquiredImage
    {
        /// <summary>The multi-page files of this run, by path: each save adds a page and writes the file anew.</summary>
        private static readonly Dictionary<string, MagickImageCollection> documents = new Dictionary<string, MagickImageCollection>();
        private readonly MagickImage image;

        internal AcquiredImage(MagickImage image, PixelType pixelType)
        {
            this.image = image;
            ImageInfo = new ImageInfo { PixelType = pixelType };
        }

        public ImageInfo ImageInfo { get; private set; }

        /// <summary>brightness from -100 to 100.</summary>
        public void ChangeBrightness(int brightness)
        {
            image.BrightnessContrast(new Percentage(brightness), new Percentage(0));
        }

        /// <summary>contrast from -100 to 100.</summary>
        public void ChangeContrast(int contrast)
        {
            image.BrightnessContrast(new Percentage(0), new Percentage(contrast));
        }

        /// <summary>Blank when the spread of the page's grey levels, as a share of the full range, is below maxNoise.</summary>
        public bool IsBlank(float maxNoise)
        {
            using (IMagickImage<byte> gray = image.Clone())
            {
                gray.Grayscale();
                return gray.Statistics().Composite().StandardDeviation / Quantum.Max < maxNoise;
            }
        }

        public void Despeckle(int maxSpeckleSize, int minBlobSize, int maxBlobSize, int minPixels)
        {
            image.Despeckle();
        }

        /// <summary>Straightens the page, filling the corners with the colour of its top-left pixel.</summary>
        public void Deskew(BorderColor borderColor, int scanIntervalX, int scanIntervalY)
        {
            image.BackgroundColor = image.GetPixels().GetPixel(0, 0).ToColor();
            image.Deskew(new Percentage(40));
            image.ResetPage();
        }

        /// <summary>Cuts away the border, colours within borderSize percent of the edge colour counting as border.</summary>
        public void DetectBorder(int borderSize)
        {
            image.ColorFuzz = new Percentage(borderSize);
            image.Trim();
            image.ResetPage();
        }

        public void Invert()
        {
            image.Negate();
        }

        public void Dispose()
        {
            image.Dispose();
        }

        /// <summary>Saves as the settings say; with none, in the format of the path's extension.</summary>
        public void Save(string path, TwainImageEncoderSettings settings)
        {
            MagickImage page = (MagickImage)image.Clone();
            TwainTiffEncoderSettings tiff = settings as TwainTiffEncoderSettings;
            TwainPdfEncoderSettings pdf = settings as TwainPdfEncoderSettings;
            if (settings != null)
                page.Quality = (uint)settings.JpegQuality;
            if (settings is TwainJpegEncoderSettings)
            {
                page.Format = MagickFormat.Jpeg;
            }
            else if (tiff != null)
            {
                page.Format = MagickFormat.Tiff;
                page.Settings.Compression = Compression(tiff.TiffCompression);
            }
            else if (pdf != null)
            {
                page.Format = MagickFormat.Pdf;
                page.Settings.Compression = Compression(pdf.PdfImageCompression);
            }
            else
            {
                page.Format = MagickFormatInfo.Create(path).Format;
            }
            if ((tiff == null || !tiff.TiffMultiPage) && (pdf == null || !pdf.PdfMultiPage))
            {
                page.Write(path);
                return;
            }
            string key = Path.GetFullPath(path);
            if (!documents.ContainsKey(key))
                documents[key] = new MagickImageCollection();
            documents[key].Add(page);
            if (pdf != null)
                documents[key].Write(path, new PdfWriteDefines { Creator = pdf.PdfDocumentInfo.Creator });
            else
                documents[key].Write(path);
        }

        private static CompressionMethod Compression(TiffCompression compression)
        {
            switch (compression)
            {
                case TiffCompression.None: return CompressionMethod.NoCompression;
                case TiffCompression.Group4: return CompressionMethod.Group4;
                case TiffCompression.Lzw: return CompressionMethod.LZW;
                case TiffCompression.Jpeg:
                case TiffCompression.JpegYCbCr: return CompressionMethod.JPEG;
                case TiffCompression.PKZip: return CompressionMethod.Zip;
                default: return CompressionMethod.Undefined;
            }
        }

        private static CompressionMethod Compression(PdfImageCompression compression)
        {
            switch (compression)
            {
                case PdfImageCompression.None: return CompressionMethod.NoCompression;
                case PdfImageCompression.CcittGroup4: return CompressionMethod.Group4;
                case PdfImageCompression.Jpeg: return CompressionMethod.JPEG;
                case PdfImageCompression.LZW: return CompressionMethod.LZW;
                case PdfImageCompression.Zip: return CompressionMethod.Zip;
                default: return CompressionMethod.Undefined;
            }
        }
    }
}
