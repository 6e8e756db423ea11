/*
 * Lists DirectShow video input devices and suggests one to use. GetSuggestedIndex returns -1 when
 * there are no devices. It returns the index whose moniker matches the last-used one, if any.
 * Otherwise it returns the device with the largest maximum capture resolution.
 */
using System.Linq;
using AForge.Video.DirectShow;

namespace TaldeVia.Services
{
    public static class CameraPicker
    {
        public static FilterInfoCollection GetDevices() =>
            new FilterInfoCollection(FilterCategory.VideoInputDevice);

        public static int GetSuggestedIndex(
            FilterInfoCollection devices,
            string lastMoniker = null)
        {
            if (devices == null || devices.Count == 0) return -1;
            if (!string.IsNullOrEmpty(lastMoniker))
                for (int i = 0; i < devices.Count; i++)
                    if (devices[i].MonikerString == lastMoniker) return i;

            // Starts at 0, so the first device is returned when no device reports capabilities.
            // The strict comparison keeps the earliest device on ties.
            int best = 0; long bestArea = -1;
            for (int i = 0; i < devices.Count; i++)
            {
                // A device that throws while being queried is skipped by the empty catch.
                try
                {
                    var caps = new VideoCaptureDevice(devices[i].MonikerString).VideoCapabilities;
                    if (caps == null || caps.Length == 0) continue;
                    long max = caps.Select(c => (long)c.FrameSize.Width * c.FrameSize.Height).Max();
                    if (max > bestArea) { bestArea = max; best = i; }
                }
                catch { }
            }
            return best;
        }
    }
}
