/*
 * Switches a display on or off by sending a configured string over a serial port and a one-byte
 * command to a USB HID device. Each public call tries both channels in turn. The serial write
 * happens on the caller's thread, while the USB send runs on a background thread held in the
 * shared sendthread field, so a call returns before the USB message goes out. Every failure on
 * either channel is swallowed, so callers get no signal when nothing was sent.
 */
using UsbHid;
using System.IO.Ports;
using System.Threading;

namespace MoviePoster
{
    class DisplayControl
    {
        /// <summary>
        /// Only one USB send thread is tracked. Each new send replaces it after waiting for or
        /// aborting the previous one.
        /// </summary>
        private static Thread sendthread;

        /// <summary>
        /// Command bytes for the USB device. Only POWER_ON_CMD and POWER_OFF_CMD are used in this
        /// class.
        /// </summary>
        const byte REBOOT_CMD = 0xAA;
        const byte RESETTODEFAULTS = 0xD1;
        const byte POWER_ON_CMD = 0xD2;
        const byte POWER_OFF_CMD = 0xD3;
        const byte SET_TIMEOUT_CMD = 0xB0;
        const byte SET_PCTIMEOUT_CMD = 0xB1;
        const byte SET_PCOFFDELAY = 0xB2;
        const byte SET_PCONDELAY = 0xB3;
        const byte SET_TVOFFDELAY = 0xB4;
        const byte SET_TVONDELAY = 0xB5;
        const byte SET_MODE = 0xB6;
        const byte SET_RAWCODE = 0xB7;
        const byte SET_CODETYPE = 0xB8;
        const byte SET_CODELEN = 0xB9;
        const byte SET_CODEVALUE = 0xBA;
        const byte SET_RELAY1_MODE = 0xBE;
        const byte SET_RELAY2_MODE = 0xBF;

        /// <summary>
        /// These carry the same byte values as SET_RELAY1_MODE and SET_RELAY2_MODE.
        /// </summary>
        const byte ACTIVATE_REALAY1 = 0xBE;
        const byte ACTIVATE_REALAY2 = 0xBF;

        const byte GET_STATUS = 0xF0;
        const byte TURNTVOFF = 0xF1;
        const byte TURNTVON = 0xF2;
        const byte TURNPCOFF = 0xF3;
        const byte TURNPCON = 0xF4;
        const byte SENDING_IR = 0xF5;
        const byte GET_SWVER = 0xF8;
        const byte GET_DEVICE = 0xF9;
        const byte GET_RAWSCODE = 0xE0;
        const byte GET_RAWCODE = 0xE1;
        const byte GET_CODETYPE = 0xE2;
        const byte GET_CODELEN = 0xE3;
        const byte GET_CODEVALUE = 0xE4;
        const byte GET_MODE = 0xE5;
        const byte TEST_POWER1 = 0xE6;
        const byte TEST_POWER2 = 0xE7;
        const byte MOTION_DETECT = 0xBB;
        const byte EXTMOTION_DETECT = 0xBC;
        const byte IRLEARNED = 0xBD;
        const byte GET_TIME = 0xE8;
        const byte SET_TIME = 0xE9;
        const byte GET_ALARMS = 0xEA;
        const byte SET_ALARMS = 0xFA;
        const byte GET_SETTINGS = 0xFB;
        const byte SET_SETTINGS = 0xFC;
        const byte GET_TVPOWERVAL = 0xEC;
        const byte GET_PCPOWERVAL = 0xED;

        public static void turnDisplayOn()
        {
            // Serial goes first and blocks until the port write finishes or fails. The USB command
            // follows regardless of the serial outcome.
            sendSerial(MoviePoster.Properties.Settings.Default.DisplayOnString);
            sendUSB(POWER_ON_CMD);
        }

        public static void turnDisplayOff()
        {
            sendSerial(MoviePoster.Properties.Settings.Default.DisplayOffString);
            sendUSB(POWER_OFF_CMD);
        }

        private static void sendUSB(byte Command)
        {
            try
            {
                // The value argument is 0, so both payload bytes sent for power commands are zero.
                sendUSBCommand(Command, 0);
            }
            catch { }
        }

        private static void sendUSBCommand(byte command, ushort value)
        {

            // Waits at most ten 100 ms sleeps, about one second, while the previous thread still
            // reports Running. A thread that is blocked or sleeping has a different ThreadState
            // and ends the wait at once.
            for (int i = 0; sendthread != null && sendthread.ThreadState == ThreadState.Running && i < 10; i++)
            {
                System.Threading.Thread.Sleep(100);
            }

            if (sendthread != null)
            {
                // The previous thread is aborted whether or not it has finished, so only the newly
                // started thread remains tracked.
                sendthread.Abort();
            }
            sendthread = new Thread(() => sendUSBCommandProcess(command, value));
            sendthread.Start();
        }

        private static void sendUSBCommandProcess(byte command, ushort value)
        {
            // A new device object is created for every send, using fixed vendor and product ids.
            UsbHidDevice usb = new UsbHidDevice(0x16C0, 0x0486);
            // The message is sent only when this new object reports no connection and Connect then
            // succeeds. Otherwise the method ends without sending.
            if (!usb.IsDeviceConnected)
            {
                if(usb.Connect())
                {
                    CommandMessage msg = new CommandMessage(command);

                    // Builds a 60-byte payload whose first two bytes hold value big-endian, and
                    // the remaining 58 bytes are zero. For example, 0x1234 gives data[0]=0x12 and
                    // data[1]=0x34.
                    byte[] data = new byte[60];
                    byte[] commandData = new byte[2];
                    commandData[0] = (byte)(value >> 8);
                    commandData[1] = (byte)(value);

                    for (int i = 0; i < 60; i++)
                    {
                        if (i < 2)
                        {
                            data[i] = commandData[i];
                        }
                        else
                        {
                            data[i] = 0;
                        }
                    }


                    // The first CommandMessage only supplies the command byte. This rebuild
                    // attaches the payload together with the three fixed byte arguments.
                    msg = new CommandMessage(msg.Command,
                        (byte)2,
                        (byte)1,
                        (byte)0,
                        data);
                    usb.SendMessage(msg);
                }
            }
        }

        private static void sendSerial(string Command)
        {
            // When UseSerialControl is off, nothing is written, and turnDisplayOn and
            // turnDisplayOff act through USB only.
            if (Properties.Settings.Default.UseSerialControl)
            {
                SerialPort port = new SerialPort(Properties.Settings.Default.SerialPort);
                port.BaudRate = Properties.Settings.Default.SerialBaud;
                port.DataBits = Properties.Settings.Default.SerialBits;

                // A setting string that matches no case leaves the SerialPort default for that
                // property. The same holds for the stop-bit and handshake switches below.
                switch (Properties.Settings.Default.SerialParity)
                {
                    case "None":
                        port.Parity = Parity.None;
                        break;
                    case "Even":
                        port.Parity = Parity.Even;
                        break;
                    case "Mark":
                        port.Parity = Parity.Mark;
                        break;
                    case "Odd":
                        port.Parity = Parity.Odd;
                        break;
                    case "Space":
                        port.Parity = Parity.Space;
                        break;
                }

                switch (Properties.Settings.Default.SerialStop)
                {
                    case "One":
                        port.StopBits = StopBits.One;
                        break;
                    case "None":
                        try
                        {
                            // SerialPort rejects StopBits.None with an
                            // ArgumentOutOfRangeException, so this setting ends the method without
                            // opening the port or sending anything.
                            port.StopBits = StopBits.None;
                        }
                        catch { return; }
                        break;
                    case "1.5":
                        port.StopBits = StopBits.OnePointFive;
                        break;
                    case "Two":
                        port.StopBits = StopBits.Two;
                        break;
                }

                switch (Properties.Settings.Default.SerialHandshake)
                {
                    case "None":
                        port.Handshake = Handshake.None;
                        break;
                    case "RequestToSend":
                        port.Handshake = Handshake.RequestToSend;
                        break;
                    case "RequestToSendXonXoff":
                        port.Handshake = Handshake.RequestToSendXOnXOff;
                        break;
                    case "XonXoff":
                        port.Handshake = Handshake.XOnXOff;
                        break;
                }

                try
                {
                    // The port is opened, written and closed for each command. If Open or Write
                    // throws, the catch swallows it and Close is skipped.
                    port.Open();
                    port.Write(Command);
                    port.Close();
                }
                catch { }
            }
        }
    }
}
