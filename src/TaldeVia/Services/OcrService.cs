/*
 * Reads text from a bitmap with Tesseract after an OpenCV binarization step. The constructor loads
 * the engine once. Read converts the image to grayscale, applies an adaptive threshold, converts
 * the result to a Pix and returns the trimmed text, or an empty string.
 */
using System;
using System.Drawing;
using Tesseract;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace TaldeVia.Services
{
    public sealed class OcrService
    {
        private readonly TesseractEngine _engine;
        public OcrService(string tessdataDir = @".\tessdata", string langs = "spa+eng")
            => _engine = new TesseractEngine(tessdataDir, langs, EngineMode.Default);

        public string Read(Bitmap bmp)
        {
            using (Mat mat = BitmapConverter.ToMat(bmp))
            using (Mat gray = new Mat())
            using (Mat bin = new Mat())
            {
                // BGR2GRAY expects a three-channel Mat.
                Cv2.CvtColor(mat, gray, ColorConversionCodes.BGR2GRAY);
                // Compares each pixel with its Gaussian-weighted 31x31 neighbourhood mean minus
                // 10. Pixels above that value become 255 and the rest become 0.
                Cv2.AdaptiveThreshold(gray, bin, 255, AdaptiveThresholdTypes.GaussianC,
                                      ThresholdTypes.Binary, 31, 10);

                using (Bitmap b = BitmapConverter.ToBitmap(bin))
                using (Pix pix = PixConverter.ToPix(b))
                using (Page page = _engine.Process(pix, PageSegMode.Auto))
                    return page.GetText()?.Trim() ?? "";
            }
        }
    }
}
