/*
 * Common contract: each reader has a display name and decodes a bitmap into text.
 */
using System.Drawing;

public interface IQrReader
{
    string Nombre { get; }
    string Read(Bitmap bmp);
}
