using System;
using System.Collections.Generic;
using System.Drawing;
using QRLector.Services;
using TaldeVia.Services;
using Xunit;

namespace QRLector.Tests
{
    public class LectoresTests
    {
        private const string Url = "https://qrlector.example/doc/4521";

        [Fact]
        public void ZXingLeeUnQrYUnoBlancoSobreNegro()
        {
            var lector = new ZXingReader();
            Assert.Equal(Url, lector.Read(Imagenes.Qr(Url)));
            // The white-on-black QR must be read as well.
            Assert.Equal(Url, lector.Read(Imagenes.Qr(Url, invertido: true)));
        }

        [Fact]
        public void ZBarLeeUnQrConLibzbar()
        {
            // Needs the native libzbar to be present.
            Assert.Equal(Url, new ZBarReader().Read(Imagenes.Qr(Url)));
        }

        [Fact]
        public void QrServiceLeeUnQr()
        {
            Assert.Equal(Url, new QrService().Read(Imagenes.Qr(Url)));
        }

        [Fact]
        public void FallbackPasaDeLargoLosQueFallanYDevuelveElPrimerTexto()
        {
            var llamados = new List<string>();
            var fallback = new FallbackQrReader(1,
                new Lector("Roto", () => throw new InvalidOperationException("sin driver"), llamados),
                new Lector("Vacio", () => null, llamados),
                new Lector("Blanco", () => "  ", llamados),
                new Lector("Bueno", () => "hola", llamados),
                new Lector("Ultimo", () => "chau", llamados));

            // Readers that throw, return null or return only blanks are passed over in order; the
            // first non-blank text wins.
            Assert.Equal("hola", fallback.Read(Imagenes.Lisa(10, 10, Color.White)));
            Assert.Equal("Bueno", fallback.Nombre);
            // Ultimo is never called: reading stops at the first reader that gives text.
            Assert.Equal(new[] { "Roto", "Vacio", "Blanco", "Bueno" }, llamados);
        }

        [Fact]
        public void FallbackSinTextoDevuelveNullYSinLectorValido()
        {
            var fallback = new FallbackQrReader(1, new Lector("Vacio", () => null, new List<string>()));

            Assert.Null(fallback.Read(Imagenes.Lisa(10, 10, Color.White)));
            // With no text from any reader, Nombre reports that no reader was valid.
            Assert.Equal("Sin lector válido", fallback.Nombre);
        }

        /// <summary>
        /// Records each call in the shared list so that the test can check the order of the calls.
        /// </summary>
        private sealed class Lector : IQrReader
        {
            private readonly Func<string> _leer;
            private readonly List<string> _llamados;

            public Lector(string nombre, Func<string> leer, List<string> llamados)
            {
                Nombre = nombre;
                _leer = leer;
                _llamados = llamados;
            }

            public string Nombre { get; }

            public string Read(Bitmap bmp)
            {
                _llamados.Add(Nombre);
                return _leer();
            }
        }
    }
}
