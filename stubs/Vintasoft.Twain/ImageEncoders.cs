// Part of the Vintasoft.Twain replacement (see Twain.cs): the settings that AcquiredImage.Save takes.
namespace Vintasoft.Twain.ImageEncoders
{
    /// <summary>Auto leaves the choice to the encoder. Ccitt4 is Group4, LZW is Lzw.</summary>
    public enum TiffCompression { Auto, None, Group4, Ccitt4 = Group4, Lzw, LZW = Lzw, Jpeg, JpegYCbCr, PKZip }

    /// <summary>Auto leaves the choice to the encoder. Ccitt4Fax is CcittGroup4.</summary>
    public enum PdfImageCompression { Auto, None, CcittGroup4, Ccitt4Fax = CcittGroup4, Jpeg, LZW, Zip }

    public abstract class TwainImageEncoderSettings
    {
        public int JpegQuality { get; set; } = 90;
    }

    public class TwainJpegEncoderSettings : TwainImageEncoderSettings { }

    public class TwainTiffEncoderSettings : TwainImageEncoderSettings
    {
        public TiffCompression TiffCompression { get; set; }
        public bool TiffMultiPage { get; set; }
    }

    public class PdfDocumentInfo
    {
        public string Creator { get; set; }
    }

    public class TwainPdfEncoderSettings : TwainImageEncoderSettings
    {
        public PdfImageCompression PdfImageCompression { get; set; }
        public PdfDocumentInfo PdfDocumentInfo { get; } = new PdfDocumentInfo();
        public bool PdfMultiPage { get; set; }
    }
}
