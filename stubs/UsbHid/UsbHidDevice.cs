// Stand-in for the UsbHid library (the USB IR receiver / display controller), written from its use in
// MoviePoster/src (PosterController.cs, DisplayControl.cs, IrCommandConfig.xaml.cs,
// CommandMessage.cs): a plain device that is never connected, so nothing is sent or received.
using System;

namespace UsbHid
{
    public class UsbHidDevice
    {
        public delegate void DataReceivedDelegate(byte[] data);

        public event DataReceivedDelegate DataReceived;
        public event Action OnConnected;
        public event Action OnDisConnected;

        public UsbHidDevice(int vendorId, int productId)
        {
        }

        public bool IsDeviceConnected => false;

        /// <summary>No device is ever found.</summary>
        public bool Connect()
        {
            return false;
        }

        /// <summary>With no device connected the message goes nowhere.</summary>
        public void SendMessage(USB.Classes.Messaging.IMesage message)
        {
        }
    }
}

namespace UsbHid.USB.Classes.Messaging
{
    /// <summary>A message for the device (008's own CommandMessage implements it).</summary>
    public interface IMesage
    {
    }
}

namespace UsbHid.USB.Classes.Ir
{
    // Only imported by IrCommandConfig.xaml.cs; holds one internal type so that the namespace exists.
    internal static class Marker { }
}
