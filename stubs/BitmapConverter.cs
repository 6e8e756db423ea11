// Stand-in de OpenCvSharp.Extensions.BitmapConverter (el paquete OpenCvSharp4.Extensions no se sirve acá):
// copia los píxeles entre un Bitmap y un Mat de 8 bits, con los miembros que usa el proyecto.
using System.Drawing;
using System.Drawing.Imaging;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        // Cualquier formato de Bitmap sale como Mat BGR (CV_8UC3)
        public static Mat ToMat(Bitmap src)
        {
            // OpenCvSharp keeps four channels for a 32-bit ARGB Bitmap; here every format gives
            // three.
            var datos = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                using (var vista = Mat.FromPixelData(datos.Height, datos.Width, MatType.CV_8UC3, datos.Scan0, datos.Stride))
                    return vista.Clone();
            }
            finally
            {
                src.UnlockBits(datos);
            }
        }

        // Mat de 1 canal (gris) o 3 canales (BGR), de 8 bits, a Bitmap de 24 bits
        public static Bitmap ToBitmap(Mat src)
        {
            var bmp = new Bitmap(src.Width, src.Height, PixelFormat.Format24bppRgb);
            var datos = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
            try
            {
                using (var destino = Mat.FromPixelData(datos.Height, datos.Width, MatType.CV_8UC3, datos.Scan0, datos.Stride))
                {
                    if (src.Channels() == 1)
                        Cv2.CvtColor(src, destino, ColorConversionCodes.GRAY2BGR);
                    else
                        src.CopyTo(destino);
                }
            }
            finally
            {
                bmp.UnlockBits(datos);
            }
            return bmp;
        }
    }
}
