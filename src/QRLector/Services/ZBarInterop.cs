/*
 * Declares a P/Invoke binding to the native ZBar version query, which returns the major, minor and
 * patch numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace QRLector.Services
{
    internal static class ZBarInterop
    {
        [DllImport("libzbar-0.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr zbar_version(out int major, out int minor, out int patch);
    }
}
