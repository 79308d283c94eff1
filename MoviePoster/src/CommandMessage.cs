using System;
using UsbHid.USB.Classes.Messaging;

namespace MoviePoster
{
    /// <summary>
    /// Represents a command message to the device.
    /// </summary>
    public class CommandMessage : IMesage
    {
        private byte[] _parameters;
        public byte length, numPackets, packetIndex;


        /// <summary>
        /// Gets the message wrapped in a encapsulation containing the data in
        /// the correct format, ready for syncronous transfer.
        /// </summary>
        /// <returns>A encapsulated message containing the data in an transferable format.</returns>
        public byte[] MessageData
        {
            get
            {
                return GetMessageData();
            }
        }

        /// <summary>
        /// Gets or sets the identifying command that this command represents
        /// </summary>
        public byte Command { get; set; }

        /// <summary>
        /// Gets or sets the parameters that this command should work with
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        ///  if the parameter array length is less than 1 byte or greater than 60 bytes
        ///  </exception>
        public byte[] Parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                if (value.Length < 1)
                    throw new ArgumentOutOfRangeException("value", "Paramater needs to be at least 1 byte long");


                if (value.Length > 60)
                    throw new ArgumentOutOfRangeException("value", "Paramater canot be longer than 60 bytes");

                _parameters = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the CommandMessage class
        /// </summary>
        /// <param name="command">A command identifier.</param>
        public CommandMessage(byte command)
        {
            Command = command;
            length = 0;
            numPackets = 1;
            packetIndex = 0;
        }
        public CommandMessage(byte command, byte length, byte numpackets, byte index, byte[] parameters)
            : this(command)
        {
            this.length = length;
            this.numPackets = numpackets;
            this.packetIndex = index;

            Parameters = parameters;
        }



        #region private methods

        /// <summary>
        /// Create resumed message containing all data required to transfer
        /// the message to the device.
        /// </summary>
        /// <returns>A <c>Byte[]</c> representing the message </returns>
        private byte[] GetMessageData()
        {


            // Data is transferred in 65 byte arrays, arranged like this:
            //
            // byte[0] = reportID
            // byte[1] = command
            // byte[2] = length
            // byte[3] = number of packets
            // byte[4] = packet index
            // byte[5-end] = parameters
            byte[] buffer = new byte[65];
            buffer[0] = 0;      // ReportID, always 0
            buffer[1] = Command;
            buffer[2] = length;
            buffer[3] = numPackets;
            buffer[4] = packetIndex;

            if (Parameters != null)
                Array.Copy(Parameters, 0, buffer, 5, Parameters.Length);

            return buffer;
        }
        #endregion
    }

}
