// Stand-in for Managed DirectX's DirectSound device list (DevicesCollection, DeviceInformation), written
// from its use in MoviePoster/src/DisplayConfigTab.xaml.cs: the audio output devices as Windows'
// DirectSoundEnumerate (dsound.dll) reports them, in that order (the order mplayer's
// "-ao dsound:device=N" counts). Where dsound.dll is missing the constructor throws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.DirectSound
{
    public struct DeviceInformation
    {
        public string Description { get; internal set; }
    }

    public class DevicesCollection : IEnumerable<DeviceInformation>
    {
        [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        private delegate bool EnumCallback(IntPtr guid, string description, string module, IntPtr context);

        [DllImport("dsound.dll", EntryPoint = "DirectSoundEnumerateW", CharSet = CharSet.Unicode)]
        private static extern int DirectSoundEnumerate(EnumCallback callback, IntPtr context);

        private readonly List<DeviceInformation> devices = new List<DeviceInformation>();

        public DevicesCollection()
        {
            EnumCallback callback = (guid, description, module, context) =>
            {
                devices.Add(new DeviceInformation { Description = description });
                return true;
            };
            Marshal.ThrowExceptionForHR(DirectSoundEnumerate(callback, IntPtr.Zero));
            GC.KeepAlive(callback);
        }

        public IEnumerator<DeviceInformation> GetEnumerator()
        {
            return devices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
