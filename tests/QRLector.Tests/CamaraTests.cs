using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TaldeVia.Services;
using Xunit;

namespace QRLector.Tests
{
    public class CamaraTests
    {
        [Fact]
        public void CameraPickerSugiereLaMasGrandeSalvoLaUltimaUsada()
        {
            // Folders sort as chica, grande, mediana; grande has the largest frame, 640×480.
            Environment.SetEnvironmentVariable("CAMARAS", Imagenes.Camaras(
                ("chica", Imagenes.Lisa(320, 240, Color.White)),
                ("grande", Imagenes.Lisa(640, 480, Color.White)),
                ("mediana", Imagenes.Lisa(480, 360, Color.White))));
            var camaras = CameraPicker.GetDevices();

            Assert.Equal("grande", camaras[CameraPicker.GetSuggestedIndex(camaras)].Name);
            // A matching last-used moniker wins over frame size.
            Assert.Equal("chica", camaras[CameraPicker.GetSuggestedIndex(camaras, camaras[0].MonikerString)].Name);

            Environment.SetEnvironmentVariable("CAMARAS", Imagenes.Camaras());
            // An empty camera folder gives no devices, and the suggestion is -1.
            Assert.Equal(-1, CameraPicker.GetSuggestedIndex(CameraPicker.GetDevices()));
        }

        [OpenCvFact]
        public void LaVentanaMuestraLaUrlQueLeeDeLaCamara()
        {
            const string url = "https://qrlector.example/doc/4521";
            var frame = Imagenes.Lisa(640, 480, Color.White);
            using (var g = Graphics.FromImage(frame))
                g.DrawImage(Imagenes.Qr(url, 200), 40, 40);
            Environment.SetEnvironmentVariable("CAMARAS", Imagenes.Camaras(("documento", frame)));

            string visto = "";
            // The form runs on its own STA thread and is pumped with DoEvents, so the frames
            // queued by BeginInvoke get processed.
            var hilo = new Thread(() =>
            {
                using (var ventana = new MainForm())
                {
                    ventana.Show();
                    // Polls for up to 30 seconds and stops as soon as any control's text holds the
                    // URL.
                    for (var fin = DateTime.Now.AddSeconds(30); DateTime.Now < fin && !visto.Contains(url); Thread.Sleep(20))
                    {
                        Application.DoEvents();
                        visto = Textos(ventana);
                    }
                    ventana.Close();
                }
            });
            hilo.SetApartmentState(ApartmentState.STA);
            hilo.Start();
            hilo.Join();

            Assert.Contains(url, visto);
        }

        /// <summary>
        /// Joins the Text of the control and all its descendants.
        /// </summary>
        private static string Textos(Control control)
        {
            var texto = control.Text;
            foreach (Control hijo in control.Controls)
                texto += "\n" + Textos(hijo);
            return texto;
        }
    }
}
