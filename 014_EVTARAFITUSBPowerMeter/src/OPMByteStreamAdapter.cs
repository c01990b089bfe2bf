/*
 * Wraps a byte-array message stream for the power meter. A Bluetooth connection first gets a
 * BufferedByteStreamAdapter, then a hex-formatting logging adapter goes on top, and Adapt makes
 * that logger the stream this adapter works through. FilterFunction is handed to the logger.
 */
using System;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    public class OPMByteStreamAdapter : MessageStreamAdapter
    {
        public OPMByteStreamAdapter(IMessageStream<byte[]> innerStream)
        {
            if (innerStream.ConnectionType.HasFlag(ConnectionType.Bluetooth))
            {
                innerStream = new BufferedByteStreamAdapter(innerStream, 0, 8);
            }

            var logger = new ByteStreamLoggingAdapter(innerStream, "OPMByteStreamLogger");
            logger.FormatAsHex = true;
            logger.LoggedMessagePrefix = "";
            logger.FilterFunction = new Func<byte[], bool>(FilterFunction);

            Adapt(logger);

            // By this point innerStream may already be the buffered wrapper, in which case the ID
            // is that wrapper's ConnectionString.
            _connectionPathID = innerStream.ConnectionString;
        }

        /// <summary>
        /// Returns false for packets starting with 0x10, 0x11, 0x12, 0xAC or 0xB3, and true for all
        /// others, including null or empty packets. Of these codes, 0x10 is the reading request and
        /// 0x11 and 0x12 are its two reply parts.
        /// </summary>
        private bool FilterFunction(byte[] msg)
        {
            if (msg != null && msg.Length > 0)
            {
                switch (msg[0])
                {
                    case 0x10:
                    case 0x11:
                    case 0x12:
                    case 0xAC:
                    case 0xB3:
                        return false;
                }
            }
            return true;
        }

        private string _connectionPathID;
        public override object ConnectionPathID
        {
            get { return _connectionPathID; }
        }
    }
}
