// Stand-in del wrapper Tesseract para .NET (NuGet no lo sirve acá): los miembros que usa OcrService,
// que le pasan los píxeles a la libtesseract5 de Debian por su API de C (capi.h).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;

namespace Tesseract
{
    public enum EngineMode
    {
        Default = 3
    }

    public enum PageSegMode
    {
        Auto = 3
    }

    // Imagen de 24 bits por píxel, como la deja el Bitmap
    public sealed class Pix : IDisposable
    {
        internal Pix(byte[] datos, int ancho, int alto, int bytesPorLinea)
        {
            Datos = datos;
            Ancho = ancho;
            Alto = alto;
            BytesPorLinea = bytesPorLinea;
        }

        internal byte[] Datos { get; }
        internal int Ancho { get; }
        internal int Alto { get; }
        internal int BytesPorLinea { get; }

        public void Dispose()
        {
        }
    }

    public static class PixConverter
    {
        public static Pix ToPix(Bitmap img)
        {
            var datos = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                var bytes = new byte[datos.Stride * datos.Height];
                Marshal.Copy(datos.Scan0, bytes, 0, bytes.Length);
                return new Pix(bytes, datos.Width, datos.Height, datos.Stride);
            }
            finally
            {
                img.UnlockBits(datos);
            }
        }
    }

    public sealed class Page : IDisposable
    {
        private readonly string _texto;

        internal Page(string texto) => _texto = texto;

        public string GetText() => _texto;

        public void Dispose()
        {
        }
    }

    public class TesseractEngine
    {
        private const string Lib = "libtesseract.so.5";

        [DllImport(Lib)] private static extern IntPtr TessBaseAPICreate();
        [DllImport(Lib)] private static extern int TessBaseAPIInit3(IntPtr api, string datapath, string language);
        [DllImport(Lib)] private static extern void TessBaseAPISetPageSegMode(IntPtr api, int mode);
        [DllImport(Lib)] private static extern void TessBaseAPISetImage(IntPtr api, byte[] datos, int ancho, int alto, int bytesPorPixel, int bytesPorLinea);
        [DllImport(Lib)] private static extern IntPtr TessBaseAPIGetUTF8Text(IntPtr api);
        [DllImport(Lib)] private static extern void TessDeleteText(IntPtr texto);
        [DllImport(Lib)] private static extern void TessBaseAPIEnd(IntPtr api);
        [DllImport(Lib)] private static extern void TessBaseAPIDelete(IntPtr api);

        private readonly IntPtr _api;

        // Init3 toma la carpeta tessdata misma y el modo por defecto del motor (EngineMode.Default)
        public TesseractEngine(string datapath, string language, EngineMode engineMode)
        {
            _api = TessBaseAPICreate();
            // The Tesseract wrapper throws TesseractException here, not InvalidOperationException.
            if (TessBaseAPIInit3(_api, datapath, language) != 0)
                throw new InvalidOperationException($"No se pudo iniciar Tesseract con '{language}' en {datapath}");
        }

        ~TesseractEngine()
        {
            TessBaseAPIEnd(_api);
            TessBaseAPIDelete(_api);
        }

        /// <summary>
        /// The wrapper throws if a Page is still undisposed; this stub never checks.
        /// </summary>
        public Page Process(Pix image, PageSegMode pageSegMode)
        {
            TessBaseAPISetPageSegMode(_api, (int)pageSegMode);
            TessBaseAPISetImage(_api, image.Datos, image.Ancho, image.Alto, 3, image.BytesPorLinea);
            IntPtr texto = TessBaseAPIGetUTF8Text(_api);
            if (texto == IntPtr.Zero) return new Page("");
            try
            {
                int largo = 0;
                while (Marshal.ReadByte(texto, largo) != 0) largo++;
                var bytes = new byte[largo];
                Marshal.Copy(texto, bytes, 0, largo);
                return new Page(Encoding.UTF8.GetString(bytes));
            }
            finally
            {
                TessDeleteText(texto);
            }
        }
    }
}
