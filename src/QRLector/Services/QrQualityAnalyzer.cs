/*
 * Rates a photo's sharpness and contrast with OpenCV and returns an edge-highlighted copy with a
 * verdict message. The image is turned to grayscale. Sharpness is the standard deviation of its
 * Laplacian, and contrast is the gap between the darkest and brightest pixel. Any exception
 * returns the caller's bitmap with the error text.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Drawing;

namespace QRLector.Services
{
    public class QrQualityAnalyzer
    {
        public (Bitmap Processed, string Info) Analizar(Bitmap original)
        {
            try
            {
                using var src = BitmapConverter.ToMat(original);
                using var gray = new Mat();
                Cv2.CvtColor(src, gray, ColorConversionCodes.BGR2GRAY);

                using var lap = new Mat();
                // A 64-bit float output keeps negative Laplacian responses, which an 8-bit result
                // would clip to zero.
                Cv2.Laplacian(gray, lap, MatType.CV_64F);
                Cv2.MeanStdDev(lap, out _, out var stdDev);
                double nitidez = stdDev.Val0;

                Cv2.MinMaxLoc(gray, out double min, out double max);
                double contraste = max - min;

                string mensaje = "Imagen aceptable";
                // Blur is tested first, so an image that is both blurry and low-contrast gets only
                // the blur message; for example, stdDev 10 with a range of 30 reports blur.
                if (nitidez < 15)
                    mensaje = "Imagen borrosa: ajustá foco 📷";
                else if (contraste < 40)
                    mensaje = "Bajo contraste: mejor iluminación 💡";

                using var edges = new Mat();
                Cv2.Canny(gray, edges, 100, 200);
                var procesada = src.Clone();
                // Canny edge pixels are painted red (BGR order 0,0,255) on a clone, leaving src
                // untouched.
                procesada.SetTo(new Scalar(0, 0, 255), edges);

                var imagen = BitmapConverter.ToBitmap(procesada);
                return (imagen, mensaje);
            }
            catch (Exception ex)
            {
                // The caller's own Bitmap instance comes back here, not a copy.
                return (original, $"Error al analizar calidad: {ex.Message}");
            }
        }
    }
}
