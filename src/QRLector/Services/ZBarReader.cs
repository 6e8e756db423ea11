/*
 * Decodes barcodes through the native ZBar library via P/Invoke. Read turns the bitmap into an
 * 8-bit grayscale buffer and pins it. It wraps the buffer in a ZBar image tagged Y800, scans it
 * and returns the text of the first symbol, or null when none is found. The native handles and the
 * pin are released in finally whatever the outcome, and exceptions are rethrown as
 * InvalidOperationException.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace QRLector.Services
{
    /// <summary>
    /// Wrapper de ZBar usando la DLL nativa en P/Invoke.
    /// Requiere que libzbar-0.dll esté en la carpeta de salida.
    /// </summary>
    public class ZBarReader : IQrReader
    {
        public string Nombre => "ZBar (libzbar-0.dll)";

        // === DLL nativa ===
        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zbar_image_scanner_create();

        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void zbar_image_scanner_destroy(IntPtr scanner);

        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int zbar_scan_image(IntPtr scanner, IntPtr image);

        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zbar_image_create();

        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void zbar_image_destroy(IntPtr image);

        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void zbar_image_set_format(IntPtr image, uint fourcc);

        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void zbar_image_set_size(IntPtr image, uint width, uint height);

        /// <summary>
        /// A zero cleanup pointer gives ZBar no release callback; the managed pin is freed in
        /// Read's finally block instead.
        /// </summary>
        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void zbar_image_set_data(IntPtr image, IntPtr data, uint length, IntPtr cleanup);

        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zbar_image_first_symbol(IntPtr image);

        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zbar_symbol_next(IntPtr symbol);

        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zbar_symbol_get_data(IntPtr symbol);

        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int zbar_symbol_get_type(IntPtr symbol);

        // === Implementación del lector ===
        public string Read(Bitmap bmp)
        {
            // These are declared before the try so finally can release whatever was created before
            // a failure.
            IntPtr scanner = IntPtr.Zero;
            IntPtr image = IntPtr.Zero;
            GCHandle fijos = default;

            try
            {
                scanner = zbar_image_scanner_create();

                // Convertir bitmap a escala de grises y extraer bytes
                var pixels = ToGrayscaleBytes(bmp);
                // ZBar guarda el puntero a los bytes: quedan fijos hasta destruir la imagen
                fijos = GCHandle.Alloc(pixels, GCHandleType.Pinned);

                image = zbar_image_create();
                // Y800 means one luminance byte per pixel, which matches ToGrayscaleBytes, whose
                // buffer is exactly Width × Height bytes long.
                zbar_image_set_format(image, MakeFourCC("Y800"));
                zbar_image_set_size(image, (uint)bmp.Width, (uint)bmp.Height);
                zbar_image_set_data(image, fijos.AddrOfPinnedObject(), (uint)pixels.Length, IntPtr.Zero);

                int n = zbar_scan_image(scanner, image);
                // A zero or negative scan result, or an empty symbol list, yields null; only the
                // first symbol is read even if several were found.
                if (n <= 0) return null;

                IntPtr symbol = zbar_image_first_symbol(image);
                if (symbol == IntPtr.Zero) return null;

                string tipo = GetSymbolName(zbar_symbol_get_type(symbol));
                // PtrToStringAnsi copies the null-terminated text into a managed string, so it
                // survives the image being destroyed in finally.
                string data = Marshal.PtrToStringAnsi(zbar_symbol_get_data(symbol));

                Console.WriteLine($"[DEBUG] ZBar detectó: {tipo} → {data}");
                return data;
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException for diagnosis.
                throw new InvalidOperationException("Error ZBar: " + ex.Message, ex);
            }
            finally
            {
                // The image is destroyed before the pin is freed, because ZBar holds the pointer
                // to the pinned pixels until then.
                if (image != IntPtr.Zero) zbar_image_destroy(image);
                if (fijos.IsAllocated) fijos.Free();
                if (scanner != IntPtr.Zero) zbar_image_scanner_destroy(scanner);
            }
        }

        // === Helpers ===
        private static byte[] ToGrayscaleBytes(Bitmap bmp)
        {
            // Convertimos a escala de grises y extraemos bytes
            BitmapData data = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format24bppRgb);

            // Stride includes row padding to a multiple of four bytes; for example, width 10 gives
            // 30 pixel bytes padded to a stride of 32.
            int stride = data.Stride;
            int byteCount = stride * bmp.Height;
            byte[] bytes = new byte[byteCount];
            Marshal.Copy(data.Scan0, bytes, 0, byteCount);
            // The lock is released right after the copy, and all later reads use the managed
            // array.
            bmp.UnlockBits(data);

            // Convertir a Grayscale (R+G+B promedio ponderado simple)
            byte[] gray = new byte[bmp.Width * bmp.Height];
            int idx = 0;
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    // Pixels sit in memory as B, G, R, hence the order below; for example, x=2,
                    // y=1 with stride 32 gives i = 32 + 6 = 38.
                    int i = y * stride + x * 3;
                    byte b = bytes[i];
                    byte g = bytes[i + 1];
                    byte r = bytes[i + 2];
                    // The weights sum to 1, so the truncated result stays within 0–255; the
                    // padding bytes are skipped, giving a tightly packed buffer.
                    gray[idx++] = (byte)((0.3 * r) + (0.59 * g) + (0.11 * b));
                }
            }
            return gray;
        }

        private static uint MakeFourCC(string fourcc)
        {
            if (fourcc.Length != 4) throw new ArgumentException("FOURCC debe tener 4 chars");
            // Characters are packed with the first in the low byte; "Y800" gives 0x30303859.
            return (uint)(fourcc[0] | (fourcc[1] << 8) | (fourcc[2] << 16) | (fourcc[3] << 24));
        }

        private static string GetSymbolName(int typeCode)
        {
            // These labels are used only for the debug line in Read; any code outside 0–13 gets a
            // generic label with the number.
            switch (typeCode)
            {
                case 0: return "None";
                case 1: return "QR Code";
                case 2: return "Code128";
                case 3: return "Code39";
                case 4: return "EAN-13";
                case 5: return "EAN-8";
                case 6: return "UPC-A";
                case 7: return "UPC-E";
                case 8: return "I25";
                case 9: return "DataBar";
                case 10: return "DataBar Expanded";
                case 11: return "PDF417";
                case 12: return "QRCode";
                case 13: return "DataMatrix";
                default: return $"Tipo desconocido ({typeCode})";
            }
        }
    }
}
