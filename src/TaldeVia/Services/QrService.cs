/*
 * Decodes QR codes only, using ZXing with auto-rotation, the harder search and inverted-image
 * attempts. Read converts the input to 24-bpp RGB first and returns the decoded text, or null when
 * no code is found.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ZXing;
using ZXing.Common;

namespace TaldeVia.Services
{
    public sealed class QrService
    {
        private readonly BarcodeReader _reader;
        public QrService() 
        {
            _reader = new BarcodeReader
            {
                AutoRotate = true,
                Options = new DecodingOptions
                {
                    TryHarder = true,
                    TryInverted = true,
                    PossibleFormats = new[] { BarcodeFormat.QR_CODE }
                }
            };
        }

        public string Read(Bitmap bmp)
        {
            // asegurar formato 24-bpp RGB
            using (Bitmap src = bmp.PixelFormat == PixelFormat.Format24bppRgb
                                ? (Bitmap)bmp.Clone()
                                : bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height),
                                            PixelFormat.Format24bppRgb))
            {
                // The decoder works on a clone, which the using statement disposes of, so the
                // caller's bitmap stays unchanged.
                return _reader.Decode(src)?.Text;
            }
        }
    }
}
