using System;
using System.Drawing;
using TaldeVia.Services;
using Xunit;

namespace QRLector.Tests
{
    public class CamaraTests
    {
        [Fact]
        public void CameraPickerSugiereLaMasGrandeSalvoLaUltimaUsada()
        {
            Environment.SetEnvironmentVariable("CAMARAS", Imagenes.Camaras(
                ("chica", Imagenes.Lisa(320, 240, Color.White)),
                ("grande", Imagenes.Lisa(640, 480, Color.White)),
                ("mediana", Imagenes.Lisa(480, 360, Color.White))));
            var camaras = CameraPicker.GetDevices();

            Assert.Equal("grande", camaras[CameraPicker.GetSuggestedIndex(camaras)].Name);
            Assert.Equal("chica", camaras[CameraPicker.GetSuggestedIndex(camaras, camaras[0].MonikerString)].Name);

            Environment.SetEnvironmentVariable("CAMARAS", Imagenes.Camaras());
            Assert.Equal(-1, CameraPicker.GetSuggestedIndex(CameraPicker.GetDevices()));
        }
    }
}
