using System;
using System.Drawing;

namespace QRLector.Services
{
    /// <summary>
    /// Tries each reader in the order given and returns the first non-blank text, URL or not;
    /// Nombre records which reader produced it.
    /// </summary>
    public class FallbackQrReader : IQrReader
    {
        private readonly IQrReader[] _readers;
        private readonly int _timeoutMs;  // milisegundos
        public string Nombre { get; private set; } = "N/A";


        public FallbackQrReader(int timeoutSegundos, params IQrReader[] readers)
        {
            // Stored in milliseconds, e.g. 5 seconds gives 5000.
            _timeoutMs = timeoutSegundos * 1000;
            _readers = readers;
        }

        public string Read(Bitmap bmp)
        {
            foreach (var reader in _readers)
            {
                Console.WriteLine($"[DEBUG] ▶ Iniciando {reader.Nombre} (máx {_timeoutMs / 1000}s)");
                // start is compared only after the reader returns, so the limit never cuts a read
                // short; it only picks which log line is printed.
                var start = DateTime.Now;

                try
                {
                    // Each reader gets its own clone, disposed after the attempt, so one reader
                    // cannot alter the bitmap the next one sees.
                    using (var clone = (Bitmap)bmp.Clone())
                    {
                        var resultado = reader.Read(clone);

                        if (!string.IsNullOrWhiteSpace(resultado))
                        {
                            // Si arrancan URLs válidas, devolvemos de una
                            if (Uri.IsWellFormedUriString(resultado, UriKind.Absolute))
                            {
                                Console.WriteLine($"[DEBUG] ✅ {reader.Nombre} detectó URL válida: {resultado}");
                                Nombre = reader.Nombre;
                                return resultado;
                            }
                            else
                            {
                                Console.WriteLine($"[DEBUG] ⚠️ {reader.Nombre} devolvió texto no-URL: {resultado}");
                                Nombre = reader.Nombre;
                                return resultado;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failing reader is logged and the loop moves on to the next one.
                    Console.WriteLine($"[DEBUG] Error en {reader.Nombre}: {ex.Message}");
                }

                // Control de timeout: si se pasó del límite, avisamos y pasamos al siguiente
                if ((DateTime.Now - start).TotalMilliseconds >= _timeoutMs)
                {
                    Console.WriteLine($"[DEBUG] ⏹ Timeout de {_timeoutMs / 1000}s agotado para {reader.Nombre}");
                }
                else
                {
                    Console.WriteLine($"[DEBUG] ⏹ {reader.Nombre} no encontró resultados en este frame.");
                }
            }

            // Si ninguno devolvió nada válido, retornamos null
            Nombre = "Sin lector válido";
            // Nombre is set on every exit path, so it always describes the last call.
            return null;
        }
    }
}
