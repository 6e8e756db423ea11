using AForge.Video;
using AForge.Video.DirectShow;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using QRLector.Properties;
using QRLector.Services;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TaldeVia.Services;

namespace QRLector
{
    // Ventana principal: cámara, lectura del QR, análisis de cada frame, calidad y OCR
    public class MainForm : Form
    {
        private const string Buscando = "Buscando QR...";

        private readonly ComboBox _camaras = new ComboBox { Width = 250, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly PictureBox _video = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
        private readonly PictureBox _procesada = new PictureBox { Dock = DockStyle.Right, Width = 320, SizeMode = PictureBoxSizeMode.Zoom };
        private readonly TextBox _salida = new TextBox { Dock = DockStyle.Bottom, Height = 90, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly Label _resultado = new Label { Dock = DockStyle.Bottom, Height = 40 };
        private readonly Label _estado = new Label { Dock = DockStyle.Bottom, Height = 40 };

        private readonly FrameAnalyzer _analizador = new FrameAnalyzer();
        /// <summary>
        /// Readers are tried in this order: ZBar first, then ZXing when ZBar throws or returns no
        /// text.
        /// </summary>
        private readonly FallbackQrReader _lector = new FallbackQrReader(3, new ZBarReader(), new ZXingReader());
        private readonly QrQualityAnalyzer _calidad = new QrQualityAnalyzer();
        private OcrService _ocr;
        private readonly FilterInfoCollection _dispositivos = CameraPicker.GetDevices();
        private VideoCaptureDevice _camara;
        private Bitmap _ultimoFrame;
        private bool _leyendo;
        /// <summary>
        /// Set on the camera thread and cleared on the UI thread, so it is volatile.
        /// </summary>
        private volatile bool _ocupado;

        public MainForm()
        {
            Text = "QRLector";
            Width = 900;
            Height = 640;
            var barra = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            barra.Controls.Add(_camaras);
            barra.Controls.Add(Boton("Leer", IniciarLectura));
            barra.Controls.Add(Boton("Calidad", AnalizarCalidad));
            barra.Controls.Add(Boton("OCR", LeerTexto));
            Controls.AddRange(new Control[] { _video, _procesada, _salida, _resultado, _estado, barra });
            _camaras.SelectedIndexChanged += (s, e) => CambiarCamara();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                ZBarInterop.zbar_version(out int major, out int minor, out int patch);
                Console.WriteLine($"[DEBUG] ZBar versión {major}.{minor}.{patch}");
            }
            catch (DllNotFoundException ex)
            {
                // Sin ZBar igual se lee: FallbackQrReader pasa a ZXing
                Console.WriteLine($"[DEBUG] ZBar no disponible: {ex.Message}");
            }

            foreach (FilterInfo dispositivo in _dispositivos)
                _camaras.Items.Add(dispositivo.Name);
            // Setting SelectedIndex raises SelectedIndexChanged, which opens the suggested camera
            // and starts reading.
            if (_dispositivos.Count == 0)
                _estado.Text = "No se encontró ninguna cámara.\nConectá una y volvé a abrir el programa.";
            else
                _camaras.SelectedIndex = CameraPicker.GetSuggestedIndex(_dispositivos, Settings.Default.UltimaCamara);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            DetenerCamara();
            base.OnFormClosing(e);
        }

        private static Button Boton(string texto, Action accion)
        {
            var boton = new Button { Text = texto };
            boton.Click += (s, e) => accion();
            return boton;
        }

        private void CambiarCamara()
        {
            DetenerCamara();
            var moniker = _dispositivos[_camaras.SelectedIndex].MonikerString;
            _camara = new VideoCaptureDevice(moniker);
            _camara.NewFrame += AlRecibirFrame;
            _camara.Start();
            Settings.Default.UltimaCamara = moniker;
            Settings.Default.Save();
            IniciarLectura();
        }

        private void DetenerCamara()
        {
            if (_camara == null) return;
            // Unhook before SignalToStop, which does not wait for the capture thread, so its last
            // frames never reach the handler.
            _camara.NewFrame -= AlRecibirFrame;
            _camara.SignalToStop();
        }

        private void IniciarLectura()
        {
            if (_camara == null) return;
            _analizador.IniciarProceso();
            _leyendo = true;
            _resultado.Text = "";
            _estado.Text = Buscando;
        }

        // Llega en el hilo de la cámara: si todavía se está leyendo el frame anterior, se saltea
        private void AlRecibirFrame(object sender, NewFrameEventArgs e)
        {
            // Only one frame is in flight at a time; frames arriving meanwhile are dropped, not
            // queued.
            if (_ocupado) return;
            _ocupado = true;
            // The device disposes its bitmap once this handler returns, before ProcesarFrame runs,
            // hence the copy.
            var frame = (Bitmap)e.Frame.Clone();
            // Controls may only be touched on the UI thread; BeginInvoke gets there without
            // blocking the camera thread.
            BeginInvoke(new Action(() => ProcesarFrame(frame)));
        }

        private void ProcesarFrame(Bitmap frame)
        {
            try
            {
                // The new image is shown before the old one is disposed, so the PictureBox never
                // paints a disposed bitmap.
                _video.Image = frame;
                _ultimoFrame?.Dispose();
                _ultimoFrame = frame;
                if (!_leyendo) return;

                // A null message means there is nothing to report, so the searching text stays.
                _estado.Text = _analizador.AnalizarFrame(frame, DetectarQr(frame)) ?? Buscando;
                var texto = _lector.Read(frame);
                if (texto == null) return;

                _resultado.Text = $"QR: {texto}\nLector: {_lector.Nombre}";
                // Reading stops at the first text found; Leer starts it again.
                _analizador.FinalizarProceso();
                _leyendo = false;
            }
            finally
            {
                // Cleared in finally so that an exception does not make every later frame get
                // skipped.
                _ocupado = false;
            }
        }

        // Caja del QR que encuentra OpenCV en el frame, o null si no hay ninguno
        private static Rectangle? DetectarQr(Bitmap frame)
        {
            using (var mat = BitmapConverter.ToMat(frame))
            using (var detector = new QRCodeDetector())
            {
                if (!detector.Detect(mat, out Point2f[] puntos)) return null;
                var caja = Cv2.BoundingRect(puntos);
                return new Rectangle(caja.X, caja.Y, caja.Width, caja.Height);
            }
        }

        private void AnalizarCalidad()
        {
            // The only thread that replaces or disposes _ultimoFrame is this UI thread, so the
            // frame stays valid here.
            if (_ultimoFrame == null) return;
            var (imagen, info) = _calidad.Analizar(_ultimoFrame);
            _procesada.Image = imagen;
            _salida.Text = info;
        }

        private void LeerTexto()
        {
            if (_ultimoFrame == null) return;
            // Tesseract se inicia recién al primer OCR, no al abrir la ventana
            _ocr ??= new OcrService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tessdata"));
            _salida.Text = _ocr.Read(_ultimoFrame).Replace("\n", Environment.NewLine);
        }
    }
}
