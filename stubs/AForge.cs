// Stand-in de AForge.Video y AForge.Video.DirectShow: una cámara por DirectShow es un dispositivo de Windows.
// Acá las cámaras salen de la carpeta que nombra la variable de entorno CAMARAS: cada subcarpeta es una cámara
// (su nombre el de la subcarpeta, su moniker la ruta completa) y sus frames son las imágenes de la subcarpeta
// en orden de nombre, una y otra vez, unas diez por segundo. Sin variable o sin subcarpetas: ninguna cámara.
// Solo tiene los miembros que el proyecto usa.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) => Frame = frame;

        public Bitmap Frame { get; }
    }
}

namespace AForge.Video.DirectShow
{
    using AForge.Video;

    public static class FilterCategory
    {
        /// <summary>
        /// The GUID is random here and the category is ignored; in AForge it is a fixed GUID that
        /// selects the enumerated DirectShow devices.
        /// </summary>
        public static readonly Guid VideoInputDevice = Guid.NewGuid();
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString)
        {
            MonikerString = monikerString;
            Name = Path.GetFileName(monikerString);
        }

        public string Name { get; }
        public string MonikerString { get; }
    }

    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
            var carpeta = Environment.GetEnvironmentVariable("CAMARAS");
            if (Directory.Exists(carpeta))
                AddRange(Directory.GetDirectories(carpeta).OrderBy(d => d, StringComparer.Ordinal)
                    .Select(d => new FilterInfo(Path.GetFullPath(d))));
        }
    }

    public class VideoCapabilities
    {
        public VideoCapabilities(Size frameSize) => FrameSize = frameSize;

        public Size FrameSize { get; }
    }

    public class VideoCaptureDevice
    {
        private static readonly string[] Extensiones = { ".png", ".jpg", ".jpeg", ".bmp" };
        private readonly string[] _imagenes;
        private volatile bool _detener;

        public VideoCaptureDevice(string deviceMoniker)
        {
            _imagenes = Directory.GetFiles(deviceMoniker)
                .Where(f => Extensiones.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        public event NewFrameEventHandler NewFrame;

        public VideoCapabilities[] VideoCapabilities
        {
            get
            {
                if (_imagenes.Length == 0) return new VideoCapabilities[0];
                using (var primera = Image.FromFile(_imagenes[0]))
                    return new[] { new VideoCapabilities(primera.Size) };
            }
        }

        public void Start()
        {
            _detener = false;
            new Thread(() =>
            {
                while (!_detener && _imagenes.Length > 0)
                {
                    foreach (var archivo in _imagenes)
                    {
                        if (_detener) break;
                        using (var frame = new Bitmap(archivo))
                            NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                        Thread.Sleep(100);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void SignalToStop() => _detener = true;
    }
}
