using System;
using System.Drawing;
using System.IO;
using QRLector.Services;
using TaldeVia.Services;
using Xunit;

namespace QRLector.Tests
{
    public class AnalisisTests
    {
        [Fact]
        public void FrameAnalyzerNoDiceNadaFueraDeUnProceso()
        {
            // Outside IniciarProceso the analyzer reports nothing, even with a QR box.
            Assert.Null(new FrameAnalyzer().AnalizarFrame(Imagenes.Lisa(320, 240, Color.White), new Rectangle(0, 0, 10, 10)));
        }

        [Fact]
        public void FrameAnalyzerAvisaSiElDocumentoSeMueve()
        {
            var analizador = new FrameAnalyzer();
            analizador.IniciarProceso();

            // The first frame is the reference; a very different second one counts as movement.
            Assert.Null(analizador.AnalizarFrame(Imagenes.Lisa(320, 240, Color.Black)));
            Assert.Contains("moviendo", analizador.AnalizarFrame(Imagenes.Lisa(320, 240, Color.White)));
        }

        [Fact]
        public void FrameAnalyzerAvisaSiElQrOcupaMenosDeUnDecimo()
        {
            var analizador = new FrameAnalyzer();
            var frame = Imagenes.Lisa(640, 480, Color.White);
            analizador.IniciarProceso();

            // 150×150 is 22,500 px, under a tenth of 640×480 (30,720); 200×160 is 32,000, over it.
            Assert.Contains("lejos", analizador.AnalizarFrame(frame, new Rectangle(0, 0, 150, 150)));
            Assert.Null(analizador.AnalizarFrame(frame, new Rectangle(0, 0, 200, 160)));
        }

        [OpenCvFact]
        public void QrQualityAnalyzerJuzgaNitidezYContraste()
        {
            var qr = Imagenes.Qr("https://qrlector.example/doc/4521");
            var (procesada, info) = new QrQualityAnalyzer().Analizar(qr);
            Assert.Equal("Imagen aceptable", info);
            Assert.Equal(qr.Size, procesada.Size);

            // A flat gray image has no edges, so it reads as blurry.
            Assert.StartsWith("Imagen borrosa", new QrQualityAnalyzer().Analizar(Imagenes.Lisa(200, 200, Color.Gray)).Info);

            // Bien nítida (ruido) pero con grises de 100 a 129: contraste 29
            var ruido = new Bitmap(200, 200);
            var azar = new Random(1);
            for (int y = 0; y < 200; y++)
                for (int x = 0; x < 200; x++)
                {
                    int gris = 100 + azar.Next(30);
                    ruido.SetPixel(x, y, Color.FromArgb(gris, gris, gris));
                }
            Assert.StartsWith("Bajo contraste", new QrQualityAnalyzer().Analizar(ruido).Info);
        }

        [OpenCvFact]
        public void OcrServiceLeePalabrasImpresas()
        {
            // Needs a tessdata folder next to the test binaries.
            var ocr = new OcrService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tessdata"));
            Assert.Contains("Documento de prueba", ocr.Read(Imagenes.Palabras("Documento de prueba")));
        }
    }
}
