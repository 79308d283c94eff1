using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MoviePoster.Tools
{
    /// <summary>
    /// Asks Windows which monitor is attached to a screen.
    /// </summary>
    public static class ScreenInterrogatory
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        /// <summary>
        /// The description of the first monitor on the screen's display adapter (for example
        /// "Generic PnP Monitor"), or "" when Windows reports none.
        /// </summary>
        public static string DeviceFriendlyName(Screen screen)
        {
            DISPLAY_DEVICE device = new DISPLAY_DEVICE();
            device.cb = Marshal.SizeOf(device);
            return EnumDisplayDevices(screen.DeviceName, 0, ref device, 0) ? device.DeviceString : "";
        }
    }
}
