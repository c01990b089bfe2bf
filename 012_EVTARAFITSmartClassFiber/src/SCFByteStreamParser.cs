/*
 * Turns a raw byte stream into framed SCFBinaryMessage objects with a state machine that can
 * resume between chunks. Each chunk from the inner stream goes through OnInnerMessageReceived into
 * ProcessBytes. ProcessBytes advances _State one byte at a time, or one block while reading the
 * body, and keeps the partly built frame in _Msg between calls, so a frame may span any number of
 * chunks. A frame has a four-byte start marker, three ASCII digits, a type letter, a four-byte
 * little-endian length, the body, a four-byte end marker, and then the same three digits and type
 * letter again. The frame is raised through _DispatchMsg only when that trailer matches the
 * header. Sending works in the other direction and writes a message's Payload to the inner stream
 * unchanged.
 */
using System;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFByteStreamParser : StreamAdapter<SCFBinaryMessage, byte[]>
    {
        private static readonly byte[] NOPBytes = System.Text.Encoding.ASCII.GetBytes("\rNOP\r");
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(SCFByteStreamParser));

        /// <summary>
        /// Holds one frame while it is assembled. SequenceID packs the three ID digit characters
        /// with the first one in the low byte, and BytesReceived counts the body bytes already
        /// copied into Data.
        /// </summary>
        class MessageFrame
        {
            public uint SequenceID;
            public byte Type = (byte)'N';
            public Int32 Length;
            public Int32 BytesReceived;
            public byte[] Data;

            public byte this[int index] { get { return Data[index]; } }
        };

#pragma warning disable
        /// <summary>
        /// There is one state per expected part of the frame, in wire order. The A states read the
        /// header's ID and type, and the B states check that the trailer repeats them after the end
        /// marker.
        /// </summary>
        enum State
        {
            msgStart1,
            msgStart2,
            msgStart3,
            msgStart4,
            msgSeqID1A,
            msgSeqID2A,
            msgSeqID3A,
            msgTypeA,
            msgLen1,
            msgLen2,
            msgLen3,
            msgLen4,
            msgReceiving,
            msgEnd1,
            msgEnd2,
            msgEnd3,
            msgEnd4,
            msgSeqID1B,
            msgSeqID2B,
            msgSeqID3B,
            msgTypeB
        };
#pragma warning restore
        internal const uint _StartOfMsg = 0x2D2D5C5C; // "\\\\---"
        internal const uint _EndOfMsg = 0x2F2F2D2D; // "--//"


        /// <summary>
        /// _State and _Msg survive across calls to ProcessBytes, which is what lets a frame be
        /// split over chunks. Reset returns both to the search for a new start marker.
        /// </summary>
        State _State = State.msgStart1;
        MessageFrame _Msg = null;
        internal bool EnableProgressMessages { get; set; }
        /// <summary>
        /// Numeric ID (0 to 999) of the last dispatched frame. It starts at 255 and is only used to
        /// decide whether to log a gap in the sequence; it never causes a frame to be rejected.
        /// </summary>
        uint _LastMsgID = 255;
        /// <summary>
        /// ID of the last frame whose header digits were read; it only appears in the gap log
        /// message.
        /// </summary>
        uint _LastStartedMsgID = 255;

        public SCFByteStreamParser(IMessageStream<Byte[]> byteStream)
        {
            AdaptProtected(byteStream);
        }

        #region StreamAdapter<Byte[], SCFBinaryMessage> implementation

        protected override void OnInnerMessageReceived(byte[] bytes)
        {
            ProcessBytes(bytes);
        }

        /// <summary>
        /// Sends msg.Payload to the inner byte stream as it is. No start marker, length or trailer
        /// is added here, because this class frames data only in the receive direction.
        /// </summary>
        public override void Send(SCFBinaryMessage msg)
        {
            if (msg == null) { throw new ArgumentNullException("msg"); }
            if (InnerStream == null) { throw new InvalidOperationException("Cannot send message because InnerStream is null"); }

            InnerStream.Send(msg.Payload);
        }

        #endregion StreamAdapter<Byte[], SCFBinaryMessage> implementation

        /// <summary>
        /// Drops any partial frame and waits for a start marker again. _LastMsgID and
        /// _LastStartedMsgID are kept, so gap logging continues across resets.
        /// </summary>
        public void Reset()
        {
            _State = State.msgStart1;
            _Msg = null;
        }

        /// <summary>
        /// Passes the frame's type and its Data array to a new SCFBinaryMessage and raises it to
        /// this adapter's listeners. _Msg is cleared by the Reset that follows in msgTypeB.
        /// </summary>
        void _DispatchMsg()
        {
            SCFBinaryMessage outMsg = new SCFBinaryMessage(_Msg.Type, _Msg.Data);
            RaiseOuterMessageReceived(outMsg);
        }

        /// <summary>
        /// Each case looks at inData[i] and advances i only when it accepts the byte. On a mismatch
        /// it calls Reset without advancing, so the rejected byte is tried again as a first start
        /// byte. For example, a lone backslash followed by 'x' and then a real marker: 'x' fails in
        /// msgStart2, is skipped in msgStart1, and the marker that follows is still found.
        /// </summary>
        void ProcessBytes(Byte[] inData)
        {
            int i = 0;

            while (i < inData.Length)
            {
                switch (_State)
                {
                    // In this search state every byte is consumed, so noise between frames is
                    // skipped one byte per pass.
                    case State.msgStart1:
                        if (inData[i++] == '\\')
                            _State = State.msgStart2;
                        break;
                    case State.msgStart2:
                        if (inData[i] == '\\')
                        {
                            ++i;
                            _State = State.msgStart3;
                        }
                        else
                            Reset();
                        break;
                    case State.msgStart3:
                        if (inData[i] == '-')
                        {
                            ++i;
                            _State = State.msgStart4;
                        }
                        else
                            Reset();
                        break;
                    case State.msgStart4:
                        if (inData[i] == '-')
                        {
                            ++i;
                            _Msg = new MessageFrame();
                            _State = State.msgSeqID1A;
                        }
                        else
                            Reset();
                        break;
                    case State.msgSeqID1A:
                        {
                            var ch = inData[i];
                            if (ch >= '0' && ch <= '9')
                            {
                                ++i;
                                // The digit character itself is stored, not its numeric value; the
                                // B states later compare the trailer against these raw bytes.
                                _Msg.SequenceID = ch;
                                _State = State.msgSeqID2A;
                            }
                            else
                                Reset();
                            break;
                        }
                    case State.msgSeqID2A:
                        {
                            var ch = inData[i];
                            if (ch >= '0' && ch <= '9')
                            {
                                ++i;
                                _Msg.SequenceID |= ((uint)ch) << 8;
                                _State = State.msgSeqID3A;
                            }
                            else
                                Reset();
                            break;
                        }
                    case State.msgSeqID3A:
                        {
                            var ch = inData[i];
                            if (ch >= '0' && ch <= '9')
                            {
                                ++i;
                                _Msg.SequenceID |= ((uint)ch) << 16;
                                _State = State.msgTypeA;

                                // Converts the three stored characters to a decimal ID, with the
                                // first digit as the hundreds. For example, digits '0','4','2' are
                                // stored as bytes 0x30, 0x34, 0x32 and give msgID 2 + 10*4 + 100*0
                                // = 42.
                                uint msgID = (uint)(ch - '0' + 10 * ((_Msg.SequenceID >> 8 & 0xff) - '0') + 100 * ((_Msg.SequenceID & 0xff) - '0'));
                                // A gap is only logged, and the frame is still parsed. ID 0 is
                                // logged unless _LastMsgID still holds its starting 255. Any other
                                // ID is logged when it is not one more than the last dispatched
                                // ID, for example 43 arriving after 41.
                                if (msgID == 0 && _LastMsgID != 255)
                                    Logger.Debug("Error: Skipped msg. Currend ID is {0}\n       Last started msg was {1}\n       Last dispatched msg was {2}", msgID, _LastStartedMsgID, _LastMsgID);
                                else if (msgID != _LastMsgID + 1)
                                {
                                    if (_LastMsgID != 255 || msgID != 0)
                                        Logger.Debug("Error: Skipped msg. Currend ID is {0}\n       Last started msg was {1}\n       Last dispatched msg was {2}", msgID, _LastStartedMsgID, _LastMsgID);
                                }
                                _LastStartedMsgID = msgID;
                            }
                            else
                                Reset();
                            break;
                        }
                    case State.msgTypeA:
                        {
                            var ch = inData[i];

                            // Any byte outside these nine letters abandons the frame, and that
                            // byte is then re-examined as a possible start byte.
                            if (ch == 'V' ||
                                ch == 'S' ||
                                ch == 'F' ||
                                ch == 'N' ||
                                ch == 'I' ||
                                ch == 'T' ||
                                ch == 'P' ||
                                ch == 'L' ||
                                ch == 'X')
                            {
                                ++i;
                                _Msg.Type = ch;
                                _State = State.msgLen1;
                            }
                            else
                                Reset();
                            break;
                        }
                    // The four length bytes arrive least significant first. For example, bytes
                    // 0x10, 0x02, 0x00, 0x00 give 0x0210, which is 528 body bytes.
                    case State.msgLen1:
                        _Msg.Length = inData[i++];
                        _State = State.msgLen2;
                        break;
                    case State.msgLen2:
                        _Msg.Length |= inData[i++] << 8;
                        _State = State.msgLen3;
                        break;
                    case State.msgLen3:
                        _Msg.Length |= inData[i++] << 16;
                        _State = State.msgLen4;
                        break;
                    case State.msgLen4:
                        _Msg.Length |= inData[i++] << 24;
                        // The body buffer is taken from ByteArrayPool once the full length is
                        // known. With a length of zero, msgReceiving moves to msgEnd1 on the next
                        // byte without consuming it.
                        _Msg.Data = ByteArrayPool.Next(_Msg.Length);
                        _State = State.msgReceiving;
                        break;
                    case State.msgReceiving:
                        {
                            // Copies as much of the body as this chunk holds, in one block. For
                            // example, with Length 10 and 4 bytes left in the chunk, 4 bytes are
                            // copied and the state stays the same. A following chunk of 8 bytes
                            // copies min(8, 6) = 6 bytes, which completes the body, and its last 2
                            // bytes go on to the end marker.
                            var cnt = Math.Min(inData.Length - i, _Msg.Length - _Msg.BytesReceived);
                            Array.Copy(inData, i, _Msg.Data, _Msg.BytesReceived, cnt);
                            _Msg.BytesReceived += cnt;
                            //  This code determines whether or not to send a 'progress' message through the parser.  This is typically used
                            //  in calibration mode to simply count the number of bytes sent.  Used to update UI.
                            if (EnableProgressMessages)
                            {
                                // Only F, I, L and S frames report progress, with one message for
                                // each chunk of body that arrives, including the last one. Other
                                // types raise nothing here.
                                switch (_Msg.Type)
                                {
                                    case (byte)'F':
                                    case (byte)'I':
                                    case (byte)'L':
                                    case (byte)'S':
                                        {
                                            // The progress type is 0x5000 ORed with the frame's
                                            // type letter, so 'F' (0x46) becomes 0x5046. Its
                                            // 8-byte body holds BytesReceived and then Length,
                                            // each as 4 bytes in BitConverter's machine byte
                                            // order.
                                            ushort typeToSend = (ushort)(0x5000 | _Msg.Type);
                                            byte[] data = new byte[8];
                                            //  Length passed into RaiseOuterMessageReceived is really just the data (bytes that we'll be sending), so don't prepend
                                            //  our data with another count...(somewhat confusing, but mimics how the code already works!)
                                            Array.Copy(BitConverter.GetBytes(_Msg.BytesReceived), 0, data, 0, 4); //BytesReceived
                                            Array.Copy(BitConverter.GetBytes(_Msg.Length), 0, data, 4, 4); //Total size
                                            RaiseOuterMessageReceived(new SCFBinaryMessage((UInt16)typeToSend, data));
                                        }
                                        break;
                                }
                            }
                            i += cnt;
                            // The parser stays in msgReceiving until the whole declared length has
                            // been copied, however many chunks that takes.
                            if (_Msg.BytesReceived == _Msg.Length)
                                _State = State.msgEnd1;
                        }
                        break;
                    case State.msgEnd1:
                        if (inData[i] == '-')
                        {
                            ++i;
                            _State = State.msgEnd2;
                        }
                        else
                            Reset();
                        break;
                    case State.msgEnd2:
                        if (inData[i] == '-')
                        {
                            ++i;
                            _State = State.msgEnd3;
                        }
                        else
                            Reset();
                        break;
                    case State.msgEnd3:
                        if (inData[i] == '/')
                        {
                            ++i;
                            _State = State.msgEnd4;
                        }
                        else
                            Reset();
                        break;
                    case State.msgEnd4:
                        if (inData[i] == '/')
                        {
                            ++i;
                            _State = State.msgSeqID1B;
                        }
                        else
                            Reset();
                        break;
                    case State.msgSeqID1B:
                        // The trailer must repeat the header's three digit bytes in the same
                        // order. Any difference drops the frame without dispatching it.
                        if (inData[i] == (_Msg.SequenceID & 0xff))
                        {
                            ++i;
                            _State = State.msgSeqID2B;
                        }
                        else
                            Reset();
                        break;
                    case State.msgSeqID2B:
                        if (inData[i] == ((_Msg.SequenceID >> 8) & 0xff))
                        {
                            ++i;
                            _State = State.msgSeqID3B;
                        }
                        else
                            Reset();
                        break;
                    case State.msgSeqID3B:
                        if (inData[i] == ((_Msg.SequenceID >> 16) & 0xff))
                        {
                            ++i;
                            _State = State.msgTypeB;
                        }
                        else
                            Reset();
                        break;
                    case State.msgTypeB:
                        if (inData[i] == _Msg.Type)
                        {
                            ++i;

                            // The ID is recomputed from the stored digits in the same way as in
                            // msgSeqID3A. It becomes the reference for the next gap check, and it
                            // is updated only for frames that are dispatched.
                            _LastMsgID = (_Msg.SequenceID >> 16 & 0xff) - (uint)'0';
                            _LastMsgID += 10 * ((_Msg.SequenceID >> 8 & 0xff) - (uint)'0');
                            _LastMsgID += 100 * ((_Msg.SequenceID & 0xff) - (uint)'0');
                            _DispatchMsg();
                        }
                        // Reset runs whether or not the type matched. On a mismatch i was not
                        // advanced, so that byte is read again in msgStart1.
                        Reset();
                        break;
                }
            }
        }

    }
}
