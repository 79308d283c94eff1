using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using UsbHid.USB.Classes;
using UsbHid.USB.Classes.Messaging;
using System.Threading;
using UsbHid.USB.Classes.Ir;
using xbox360MediaInterface;
using System.Windows.Interop;
using UsbHid;
using System.Windows.Controls.Primitives;
using MediaPlayerInterface;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for IrCommandConfig.xaml
    /// </summary>
    public partial class IrCommandConfig : UserControl
    {
        /// <summary>
        /// Shared with the caller: the learn and clear actions write irCode straight into this
        /// object.
        /// </summary>
        public irCommand Command;
        System.Timers.Timer timer;
        bool learnMode = false;
        private const byte REC_IRCODEVALUE = 0xF6;

        public IrCommandConfig(irCommand command)
        {
            // Learn mode expires five seconds after Learn is clicked; the timer fires on a
            // thread-pool thread and only resets the flag.
            timer = new System.Timers.Timer(5000);
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            Command = command;
            InitializeComponent();
            irCodeName.Text = Command.name;
            irCodeValue.Text = Command.irCode;
            //register interest in USB Data
            PosterController.Device.DataReceived += new UsbHid.UsbHidDevice.DataReceivedDelegate(Device_DataReceived);

        }

        void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            learnMode = false;
        }

        void Device_DataReceived(byte[] data)
        {
            //handle incoming USB data
            // do this asyncronously to prevent UI thread from locking
            Task.Factory.StartNew(() => processUSBData(data));
        }
        private void processUSBData(byte[] data)
        {
            //did we receive an IR code value?
            byte command = data[1];
            // The command byte is data[1]. Reports carrying any other command are ignored, even in
            // learn mode.
            if (command == REC_IRCODEVALUE)
            {
                if (learnMode)
                {
                    // Only the first matching report after Learn is captured, because learnMode is
                    // cleared right after.
                    string processedRecHex = getHexValue(data);
                    Command.irCode = processedRecHex;

                    // processUSBData runs on a worker task, so the text box is updated through the
                    // dispatcher.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        irCodeValue.Text = Command.irCode;
                    }));
                    learnMode = false;
                }

            }
        }

        private string getHexValue(byte[] data)
        {
            //gets the hex value whether it be 4 bytes or 8 bytes long
            string value = "";
            // data[2] gives the payload length and the code bytes start at data[5]. A length of 4
            // gives 8 hex characters, for example 0A1B2C3D; a length of 0 gives an empty string.
            int recvLength = Convert.ToInt32(data[2]);
            for (int i = 0; i < recvLength; i++)
            {
                value += data[i + 5].ToString("X2");
            }
            return value;
        }
        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            // Eight zero hex digits mark the button as having no code.
            Command.irCode = "00000000";
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                irCodeValue.Text = Command.irCode;
            }));
        }

        private void learnButton_Click(object sender, RoutedEventArgs e)
        {
            learnMode = true;
            timer.Stop();
            timer.Start();
        }

    }
}
