/*
 * Decodes barcodes with ZXing.Net. A single configured reader instance serves every call. Read
 * hands it a 24-bit RGB copy of the bitmap, logs the format and text, and returns the decoded text
 * or null when nothing is found.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ZXing;
using ZXing.Common;

namespace QRLector.Services
{
    public class ZXingReader : IQrReader
    {
        /// <summary>
        /// TryHarder and TryInverted trade speed for catching faint or light-on-dark codes, and
        /// AutoRotate also tries rotated orientations.
        /// </summary>
        private readonly BarcodeReader _reader = new BarcodeReader
        {
            AutoRotate = true,
            Options = new DecodingOptions
            {
                TryHarder = true,
                TryInverted = true,
                PossibleFormats = new[]
                {
                    BarcodeFormat.QR_CODE,
                    BarcodeFormat.CODE_128,
                    BarcodeFormat.CODE_39,
                    BarcodeFormat.CODE_93,
                    BarcodeFormat.EAN_13,
                    BarcodeFormat.EAN_8,
                    BarcodeFormat.UPC_A,
                    BarcodeFormat.UPC_E,
                    BarcodeFormat.PDF_417,
                    BarcodeFormat.DATA_MATRIX,
                    BarcodeFormat.ITF,
                    BarcodeFormat.RSS_14,
                    BarcodeFormat.RSS_EXPANDED,
                    BarcodeFormat.AZTEC
                }
            }
        };

        public string Nombre => "ZXing.Net";

        public string Read(Bitmap bmp)
        {
            // A copy is always decoded and disposed, so the caller's bitmap is never disposed
            // here; other pixel formats are converted during cloning.
            Bitmap toDecode = bmp.PixelFormat == PixelFormat.Format24bppRgb
                ? (Bitmap)bmp.Clone()
                : bmp.Clone(
                    new Rectangle(0, 0, bmp.Width, bmp.Height),
                    PixelFormat.Format24bppRgb);

            using (toDecode)
            {
                var result = _reader.Decode(toDecode);
                if (result != null)
                {
                    Console.WriteLine($"[DEBUG] ZXing detectó: {result.BarcodeFormat} → {result.Text}");
                    return result.Text;
                }
                return null;
            }
        }
    }
}
