/*
 * Defines a log4net UDP appender that sends each logging event as BinaryFormatter-serialized bytes
 * instead of laid-out text, so no layout is required. ActivateOptions must run before the first
 * Append, because it creates the serializer.
 */
using System;
using System.IO;
using log4net.Appender;
using log4net.Core;
using System.Runtime.Serialization.Formatters.Binary;

namespace EVTARA.FIT.Logging
{
    public class UdpBinaryAppender : UdpAppender
    {
        private BinaryFormatter _serializer;

        protected override bool RequiresLayout
        {
            get { return false; }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // These flags make log4net capture the message, thread name, location, exception and
            // properties into the event before it is serialized.
            loggingEvent.Fix = _MyFix;

            //Stream to byte array
            MemoryStream ms = new MemoryStream();
            _serializer.Serialize(ms, loggingEvent);
            byte[] loggingEventBuffer = ms.ToArray();

            //Calculate buffer size
            int sendBufferSize = SendBufferSize; //Seperate reference in-case it changes; it shouldn't anyway
            // With a positive SendBufferSize, the bytes get a 4-byte length prefix in this
            // machine's byte order and are split into datagrams of at most that size; zero or less
            // sends one unprefixed datagram. Example: a 10,000-byte event with size 4096 becomes
            // 10,004 bytes, sent as 4096, 4096 and 1812.
            if (sendBufferSize > 0)
            {
                byte[] temp = new byte[loggingEventBuffer.Length + 4];
                Array.Copy(BitConverter.GetBytes(loggingEventBuffer.Length), 0, temp, 0, 4);
                Array.Copy(loggingEventBuffer, 0, temp, 4, loggingEventBuffer.Length);

                for (int i = 0; i < temp.Length; i += sendBufferSize)
                {
                    int length = Math.Min(temp.Length - i, sendBufferSize);
                    byte[] data = new byte[length];
                    Array.Copy(temp, i, data, 0, length);
                    Client.Send(data, data.Length, RemoteEndPoint);
                }
            }
            else
            {
                Client.Send(loggingEventBuffer, loggingEventBuffer.Length, RemoteEndPoint);
            }
        }

        public override void ActivateOptions()
        {
            base.ActivateOptions();
            this._serializer = new BinaryFormatter();
        }

        private static FixFlags _MyFix = FixFlags.Message | FixFlags.ThreadName | FixFlags.LocationInfo
            | FixFlags.Exception | FixFlags.Properties;

        public int SendBufferSize { get; set; }
    }
}
