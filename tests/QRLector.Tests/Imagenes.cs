using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

// CAMARAS es una sola para todo el proceso
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QRLector.Tests
{
    // El nativo de OpenCvSharp se sirve solo para x64: en otra arquitectura se saltean los tests que lo usan
    public sealed class OpenCvFactAttribute : FactAttribute
    {
        public OpenCvFactAttribute()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
                Skip = "OpenCvSharp no tiene nativo para " + RuntimeInformation.ProcessArchitecture;
        }
    }

    internal static class Imagenes
    {
        // Como en Program.Main, WinForms arranca antes que OpenCV: en Mono inicia GTK 2, y si el nativo
        // de OpenCV (que trae GTK 3) ya está cargado, GTK aborta el proceso. Todo test pasa por acá primero.
        static Imagenes() => Application.EnableVisualStyles();

        /// <summary>
        /// The side defaults to 240 px; invertido draws white modules on black.
        /// </summary>
        public static Bitmap Qr(string texto, int lado = 240, bool invertido = false) => new BarcodeWriter
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new EncodingOptions { Width = lado, Height = lado },
            Renderer = invertido ? new BitmapRenderer { Foreground = Color.White, Background = Color.Black } : new BitmapRenderer()
        }.Write(texto);

        public static Bitmap Lisa(int ancho, int alto, Color color)
        {
            var bmp = new Bitmap(ancho, alto);
            using (var g = Graphics.FromImage(bmp))
                g.Clear(color);
            return bmp;
        }

        public static Bitmap Palabras(string texto)
        {
            var bmp = Lisa(700, 120, Color.White);
            using (var g = Graphics.FromImage(bmp))
            using (var fuente = new Font(FontFamily.GenericSansSerif, 36))
                g.DrawString(texto, fuente, Brushes.Black, 10, 30);
            return bmp;
        }

        // Una carpeta de cámaras para el stand-in de AForge: una subcarpeta por cámara, con sus frames
        public static string Camaras(params (string Nombre, Bitmap Frame)[] camaras)
        {
            // A fresh folder per call, so no test sees cameras left by another; called with no
            // cameras it yields zero devices.
            var carpeta = Path.Combine(Path.GetTempPath(), "camaras-" + Guid.NewGuid());
            Directory.CreateDirectory(carpeta);
            foreach (var (nombre, frame) in camaras)
            {
                Directory.CreateDirectory(Path.Combine(carpeta, nombre));
                // One frame per camera, so the device repeats the same image.
                frame.Save(Path.Combine(carpeta, nombre, "frame.png"));
            }
            return carpeta;
        }
    }
}
