/*
 * Checks camera frames during a timed capture session and returns a user-facing hint in Spanish,
 * or null when nothing needs correcting. IniciarProceso starts the clock and clears the stored
 * frame. AnalizarFrame then runs the timeout, motion and QR-size checks in that order, keeping a
 * clone of the latest frame for the next motion comparison. FinalizarProceso disposes of that
 * clone.
 */
using System;
using System.Drawing;

namespace QRLector.Services
{
    public class FrameAnalyzer
    {
        private Bitmap _lastFrame = null;

        private readonly int _maxTiempoSegundos = 10;
        /// <summary>
        /// Limit for the colour-difference sum returned by CompararFrames.
        /// </summary>
        private readonly int _umbralMovimiento = 500000;
        /// <summary>
        /// The QR box area must be at least this fraction of the frame area.
        /// </summary>
        private readonly double _umbralAreaRelativa = 0.10; // 10%
        private DateTime _inicioProceso;
        private bool _procesoActivo = false;

        public void IniciarProceso()
        {
            _procesoActivo = true;
            _inicioProceso = DateTime.Now;
            _lastFrame = null;
        }

        public void FinalizarProceso()
        {
            _procesoActivo = false;
            _lastFrame?.Dispose();
            _lastFrame = null;
        }

        public string AnalizarFrame(Bitmap frame, Rectangle? qrBoundingBox = null)
        {
            // Null here is the same as the OK result, so a caller cannot tell an inactive session
            // from a good frame.
            if (!_procesoActivo)
                return null;

            // Validar tiempo máximo
            if ((DateTime.Now - _inicioProceso).TotalSeconds > _maxTiempoSegundos)
            {
                // The timeout is checked first and does not update the stored frame. Once the
                // timeout passes, every call returns this message until IniciarProceso runs again.
                return "No se detectó QR en el tiempo esperado.\nPosible problema de cámara.";
            }

            // Validar movimiento abrupto
            if (_lastFrame != null && CompararFrames(_lastFrame, frame) > _umbralMovimiento)
            {
                // The moving frame is still stored, so the next call is compared with it and not
                // with an older frame.
                _lastFrame.Dispose();
                _lastFrame = (Bitmap)frame.Clone();
                return "El documento se está moviendo demasiado.\nMantenelo más quieto.";
            }

            _lastFrame?.Dispose();
            _lastFrame = (Bitmap)frame.Clone();

            // Validar tamaño del QR (si se detectó)
            if (qrBoundingBox.HasValue)
            {
                // For example, a 150x150 box in a 640x480 frame gives 22500/307200 ≈ 0.073, which
                // is below 0.10, so the result is "too far". A 200x200 box gives about 0.13 and
                // passes.
                var qrArea = qrBoundingBox.Value.Width * qrBoundingBox.Value.Height;
                var frameArea = frame.Width * frame.Height;
                var areaRelativa = (double)qrArea / frameArea;

                if (areaRelativa < _umbralAreaRelativa)
                {
                    return "El documento está demasiado lejos.\nAcercalo un poco más a la cámara.";
                }
            }

            return null; // OK
        }

        private int CompararFrames(Bitmap a, Bitmap b)
        {
            int acumulador = 0;
            // Samples every 10th pixel on both axes. The loop bounds come from a, so b must be at
            // least as large as a.
            int step = 10;

            for (int y = 0; y < a.Height; y += step)
            {
                for (int x = 0; x < a.Width; x += step)
                {
                    Color c1 = a.GetPixel(x, y);
                    Color c2 = b.GetPixel(x, y);
                    // Each sample adds between 0 and 765.
                    acumulador += Math.Abs(c1.R - c2.R) + Math.Abs(c1.G - c2.G) + Math.Abs(c1.B - c2.B);
                }
            }

            return acumulador;
        }
    }
}
