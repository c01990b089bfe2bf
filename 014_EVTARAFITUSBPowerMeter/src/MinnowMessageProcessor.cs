/*
 * Translates between the power meter's byte protocol and named interface messages, in both
 * directions. Going out, ProcessMessage(InterfaceMessage) maps a message-type name and its Data to
 * a command byte with an optional payload, then raises DeviceMessageReady. Coming in,
 * ProcessMessage(DeviceMessage) passes each packet through CollateMessageBytes. That method joins
 * multi-part reports (readings, stored wavelengths, calibration values) into one buffer, using the
 * shared _nextTypeCode and _msgBytes state. Convert then turns the result into an
 * InterfaceMessage, raised through InterfaceMessageReady. Parts must arrive in order, and the
 * instance holds at most one partial report at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Devices;
using System.Globalization;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.USBPowerMeter
{
    class MinnowMessageProcessor : IMessageProcessor
    {
        public event EventHandler<DeviceMessageEventArgs> DeviceMessageReady;

        /// <summary>
        /// Builds at most one command per call. An unknown type name, missing required Data or a
        /// failed conversion all leave msg null, so no event is raised.
        /// </summary>
        public void ProcessMessage(InterfaceMessage intMsg)
        {
            DeviceMessage msg = null;

            // Any exception from a cast or conversion below is swallowed. Each case assigns msg
            // only as its last step, so a throw always leaves msg null.
            try
            {
                byte[] msgBytes = null;
                // Matches on the ToString text of MessageType; a name with no case builds nothing.
                switch(intMsg.MessageType.ToString())
                {
                    // Parameterless queries like this one send just the command code through the
                    // single-argument DeviceMessage constructor.
                    case "StoredValueCount":
                        msg = new DeviceMessage(0x84);
                        break;
                    case "RequestStoredValue":
                        // Null Data sends nothing. The cast unboxes, so Data must hold a byte; a
                        // boxed int or any other type throws, and the catch drops the request.
                        if(intMsg.Data != null)
                        {
                            msgBytes = new byte[2];
                            msgBytes[0] = 0x86;
                            msgBytes[1] = (byte)intMsg.Data;

                            // The command byte is passed both as the code and as byte 0 of the
                            // payload; every payload built in this method repeats it that way.
                            msg = new DeviceMessage((byte)0x86, msgBytes);
                        }
                        break;
                    case "ClearStoredValues":
                        msg = new DeviceMessage(0x85);
                        break;
                    case "Threshold":
                        // Threshold serves as both query and set: null Data reads the current
                        // value with 0x41, and anything else is written with 0x40.
                        if(intMsg.Data == null)
                        {
                            msg = new DeviceMessage(0x41);
                            break;
                        }

                        msgBytes = new byte[4];
                        msgBytes[0] = 0x40;
                        OPMMessageUtils.WriteDouble(System.Convert.ToDouble(intMsg.Data), msgBytes, 1);
                        msg = new DeviceMessage((byte)0x40, msgBytes);

                        break;
                    case "DeviceType":
                        msg = new DeviceMessage(0x72);
                        break;
                    case "FirmwareVersion":
                        msg = new DeviceMessage(0x70);
                        break;
                    case "SerialNumber":
                        msg = new DeviceMessage(0x80);
                        break;
                    case "UnlockChallenge":
                        msg = new DeviceMessage(0x81);
                        break;
                    case "SendCalCommand":
                        // Only a ResistorCalibrationInfo is accepted; anything else returns at
                        // once without raising an event.
                        if (intMsg.Data == null || !(intMsg.Data is ResistorCalibrationInfo)) return;

                        ResistorCalibrationInfo info = intMsg.Data as ResistorCalibrationInfo;
                        msgBytes = new byte[4];
                        // The value is written before the resistor index is checked. An index
                        // outside 0–7 matches no inner case, so msg stays null and the filled
                        // buffer is discarded.
                        OPMMessageUtils.WriteDouble(info.Value, msgBytes, 1);
                        // Resistor n maps to command 0x51 + n; for example, Resistor 3 gives 0x54,
                        // used both as the code and as byte 0.
                        switch (info.Resistor)
                        {
                            case 0:
                                msgBytes[0] = 0x51;
                                msg = new DeviceMessage((byte)0x51, msgBytes);
                                break;
                            case 1:
                                msgBytes[0] = 0x52;
                                msg = new DeviceMessage((byte)0x52, msgBytes);
                                break;
                            case 2:
                                msgBytes[0] = 0x53;
                                msg = new DeviceMessage((byte)0x53, msgBytes);
                                break;
                            case 3:
                                msgBytes[0] = 0x54;
                                msg = new DeviceMessage((byte)0x54, msgBytes);
                                break;
                            case 4:
                                msgBytes[0] = 0x55;
                                msg = new DeviceMessage((byte)0x55, msgBytes);
                                break;
                            case 5:
                                msgBytes[0] = 0x56;
                                msg = new DeviceMessage((byte)0x56, msgBytes);
                                break;
                            case 6:
                                msgBytes[0] = 0x57;
                                msg = new DeviceMessage((byte)0x57, msgBytes);
                                break;
                            case 7:
                                msgBytes[0] = 0x58;
                                msg = new DeviceMessage((byte)0x58, msgBytes);
                                break;
                        }
                        break;
                    case "Unlock":
                        // Data must be a byte array of at least 7 bytes; those 7 bytes follow the
                        // 0x82 code. A null, shorter or non-array Data throws inside the try, and
                        // nothing is sent.
                        msgBytes = new byte[8];
                        msgBytes[0] = 0x82;
                        Array.Copy((byte[])intMsg.Data, 0, msgBytes, 1, 7); 
                        msg = new DeviceMessage((byte)0x82, msgBytes);
                        break;
                    case "Wavelength":
                        // Follows the same query/set pattern as Threshold: null reads with 0x21,
                        // and otherwise 0x20 carries the wavelength as a 16-bit value from index
                        // 1.
                        if (intMsg.Data == null)
                        {
                            msg = new DeviceMessage(0x21);
                            break;
                        }

                        msgBytes = new byte[3];
                        msgBytes[0] = 0x20;
                        // Convert.ToInt16 throws OverflowException for values outside
                        // -32768..32767 (for example, 40000), and the catch drops the command.
                        OPMMessageUtils.WriteInt16(System.Convert.ToInt16(intMsg.Data), msgBytes, 1);
                        msg = new DeviceMessage((byte)0x20, msgBytes);
                        break;
                    case "ReadingValues":
                        msg = new DeviceMessage(0x10);
                        break;
                    case "SetAutoWaveMode":
                        // The three flag commands below need a boxed bool. Null returns early, and
                        // the payload byte is 1 for true and 0 for false.
                        if (intMsg.Data == null) return;
                        msgBytes = new byte[2];
                        msgBytes[0] = 0x22;
                        msgBytes[1] = (((bool)intMsg.Data) ? (byte)0x1 : (byte)0x0);
                        msg = new DeviceMessage((byte)0x22, msgBytes);
                        break;
                    case "IsRefMode":
                        if (intMsg.Data == null) return;
                        msgBytes = new byte[2];
                        msgBytes[0] = 0x42;
                        msgBytes[1] = (((bool)intMsg.Data) ? (byte)1 : (byte)0);
                        msg = new DeviceMessage((byte)0x42, msgBytes);
                        break;
                    case "SetPermMode":
                        if (intMsg.Data == null) return;
                        msgBytes = new byte[2];
                        msgBytes[0] = 0x29;
                        msgBytes[1] = (((bool)intMsg.Data) ? (byte)1 : (byte)0);
                        msg = new DeviceMessage((byte)0x29, msgBytes);
                        break;
                    case "StoredWavelengths":
                        msg = new DeviceMessage(0x26);
                        break;
                    case "AddStoredWavelength":
                        // Add and delete share a 3-byte layout: the code, then the wavelength as
                        // an Int16 from index 1. Each needs non-null Data.
                        if (intMsg.Data == null) return;
                        msgBytes = new byte[3];
                        msgBytes[0] = 0x23;
                        OPMMessageUtils.WriteInt16(System.Convert.ToInt16(intMsg.Data), msgBytes, 1);
                        msg = new DeviceMessage((byte)0x23, msgBytes);
                        break;
                    case "DelStoredWavelength":
                        if (intMsg.Data == null) return;
                        msgBytes = new byte[3];
                        msgBytes[0] = 0x24;
                        OPMMessageUtils.WriteInt16(System.Convert.ToInt16(intMsg.Data), msgBytes, 1);
                        msg = new DeviceMessage((byte)0x24, msgBytes);
                        break;
                    case "SetReference":
                        msg = new DeviceMessage(0x43);
                        break;
                    case "BootDevice":
                        msg = new DeviceMessage(0x0A);
                        break;
                    case "CalibrationValues":
                        msg = new DeviceMessage(0x90);
                        break;
                    case "DevicePowerLevel":
                        msg = new DeviceMessage(0x73);
                        break;
                }
            } 
            catch 
            { }

            // Raised outside the try, so an exception thrown by a subscriber is not swallowed by
            // the catch above.
            if (msg != null && DeviceMessageReady != null)
                DeviceMessageReady(this, new DeviceMessageEventArgs(msg));
        }

        /// <summary>
        /// Type codes of the parts that CollateMessageBytes joins; a reading arrives as 0x11
        /// followed by 0x12.
        /// </summary>
        private const byte ReadingPartA = 0x11;
        private const byte ReadingPartB = 0x12;

        /// <summary>
        /// Stored wavelengths arrive as three parts, 0x26, 0x27 and 0x28, in that order.
        /// </summary>
        private const byte StoredWavsA = 0x26;
        private const byte StoredWavsB = 0x27;
        private const byte StoredWavsC = 0x28;

        /// <summary>
        /// The same 0x31 value appears in Convert, where it is reported as a button press.
        /// </summary>
        private const byte StoredTips = 0x31;

        /// <summary>
        /// Code of the part expected next in the pending multi-part report. A value of 0 means none
        /// is pending, so continuation parts are ignored until a new first part arrives.
        /// </summary>
        private byte _nextTypeCode = 0;
        /// <summary>
        /// Buffer being filled for the pending report. Each first part allocates a new buffer,
        /// dropping any report left unfinished.
        /// </summary>
        private byte[] _msgBytes = null;

        public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReady;

        /// <summary>
        /// Packets that CollateMessageBytes holds back return null and produce no event. A
        /// completed buffer is rewrapped, with its first byte as the type code, before Convert
        /// runs.
        /// </summary>
        public void ProcessMessage(DeviceMessage deviceMsg)
        {
            byte[] data = CollateMessageBytes(deviceMsg.Data);

            if (data != null)
            {
                InterfaceMessage msg = Convert(new DeviceMessage(data[0], data));

                if(msg != null && InterfaceMessageReady != null)
                    InterfaceMessageReady(this, new InterfaceMessageEventArgs(msg));
            }
        }

        /// <summary>
        /// Returns the bytes to convert now. It returns null for null or empty input, while a
        /// report is incomplete, or when a part arrives out of order. All sequences share
        /// _nextTypeCode, so a continuation part from one sequence cancels a different pending one.
        /// </summary>
        private byte[] CollateMessageBytes(byte[] data)
        {
            byte[] retBytes = null;

            if (data == null || data.Length == 0)
                return null;

            switch (data[0])
            {
                // A reading's first part is copied whole from index 0 into a 16-byte buffer. This
                // keeps 0x11 at index 0, so Convert treats the joined result as a reading.
                case ReadingPartA:
                    _msgBytes = new byte[16];
                    CopyPart(data, 0, _msgBytes, 0, data.Length);
                    _nextTypeCode = ReadingPartB;
                    break;
                case ReadingPartB:
                    if (_nextTypeCode == ReadingPartB)
                    {
                        // The second part is copied whole, its 0x12 header included, from index 8,
                        // so its byte k lands at buffer index 8 + k. ParsedReadingValues relies on
                        // this layout; for example, the wavelength at indices 10–11 comes from
                        // this part's bytes 2–3.
                        CopyPart(data, 0, _msgBytes, 8, data.Length);
                        // The buffer is handed out and the field cleared, so the caller gets the
                        // completed array and the next report starts fresh.
                        retBytes = _msgBytes; _msgBytes = null;
                    }
                    // Reset on both paths, so a 0x12 with no pending 0x11 is simply dropped.
                    _nextTypeCode = 0x0;
                    break;
                case StoredWavsA:
                    // 22 bytes holds the 0x26 code plus three 7-byte payloads. Each part's own
                    // header byte at index 0 is skipped, so the payloads land at 1, 8 and 15.
                    _msgBytes = new byte[22];
                    _msgBytes[0] = StoredWavsA;
                    CopyPart(data, 1, _msgBytes, 1, 7);
                    _nextTypeCode = StoredWavsB;
                    break;
                case StoredWavsB:
                    // An out-of-order 0x27 cancels the pending report; later parts are refused
                    // until a new 0x26 starts again.
                    if (_nextTypeCode == StoredWavsB)
                    {
                        CopyPart(data, 1, _msgBytes, 8, 7);
                        _nextTypeCode = StoredWavsC;
                    }
                    else
                        _nextTypeCode = 0x0;
                    break;
                case StoredWavsC:
                    if (_nextTypeCode == StoredWavsC)
                    {
                        CopyPart(data, 1, _msgBytes, 15, 7);
                        retBytes = _msgBytes; _msgBytes = null;
                    }
                    _nextTypeCode = 0x0;
                    break;

                case 0x90:
                    // 55 bytes holds the 0x90 code plus nine 6-byte payloads from parts 0x90 to
                    // 0x98, placed at 1, 7, 13 and so on up to 49.
                    _msgBytes = new byte[55];
                    _msgBytes[0] = 0x90;
                    CopyPart(data, 1, _msgBytes, 1, 6);
                    _nextTypeCode = 0x91;
                    break;
                case 0x91:
                    if(_nextTypeCode == 0x91)
                    {
                        CopyPart(data, 1, _msgBytes, 7, 6);
                        _nextTypeCode = 0x92;
                    }
                    else
                        _nextTypeCode = 0x0;
                    break;
                case 0x92:
                    if (_nextTypeCode == 0x92)
                    {
                        CopyPart(data, 1, _msgBytes, 13, 6);
                        _nextTypeCode = 0x93;
                    }
                    else
                        _nextTypeCode = 0x0;
                    break;
                case 0x93:
                    if (_nextTypeCode == 0x93)
                    {
                        CopyPart(data, 1, _msgBytes, 19, 6);
                        _nextTypeCode = 0x94;
                    }
                    else
                        _nextTypeCode = 0x0;
                    break;
                case 0x94:
                    if (_nextTypeCode == 0x94)
                    {
                        CopyPart(data, 1, _msgBytes, 25, 6);
                        _nextTypeCode = 0x95;
                    }
                    else
                        _nextTypeCode = 0x0;
                    break;
                case 0x95:
                    if (_nextTypeCode == 0x95)
                    {
                        CopyPart(data, 1, _msgBytes, 31, 6);
                        _nextTypeCode = 0x96;
                    }
                    else
                        _nextTypeCode = 0x0;
                    break;
                case 0x96:
                    if (_nextTypeCode == 0x96)
                    {
                        CopyPart(data, 1, _msgBytes, 37, 6);
                        _nextTypeCode = 0x97;
                    }
                    else
                        _nextTypeCode = 0x0;
                    break;
                case 0x97:
                    if (_nextTypeCode == 0x97)
                    {
                        CopyPart(data, 1, _msgBytes, 43, 6);
                        _nextTypeCode = 0x93;
                    }
                    else
                        _nextTypeCode = 0x0;
                    break;
                case 0x98:
                    // The final part checks for 0x93, which is the value the 0x97 case leaves in
                    // _nextTypeCode.
                    if (_nextTypeCode == 0x93)
                    {
                        CopyPart(data, 1, _msgBytes, 49, 6);
                        retBytes = _msgBytes;
                    }
                    _nextTypeCode = 0x0;
                    break;
                default:
                    // Any other code is a single-packet message and passes through unchanged,
                    // without touching a pending report.
                    retBytes = data;
                    break;
            }

            return retBytes;
        }

        /// <summary>
        /// Copies up to length bytes, clamped to what both arrays can supply and hold, so a short
        /// or long packet cannot overrun. For example, a 5-byte packet copied from index 1 with
        /// length 7 moves min(7, 4) = 4 bytes; the last three bytes of the 7-byte slot stay zero.
        /// </summary>
        private static void CopyPart(byte[] source, int sourceIndex, byte[] dest, int destIndex, int length)
        {
            int count = Math.Min(length, Math.Min(source.Length - sourceIndex, dest.Length - destIndex));
            if (count > 0)
                Array.Copy(source, sourceIndex, dest, destIndex, count);
        }

        /// <summary>
        /// Maps a complete packet to an InterfaceMessage by its first byte. An unknown code,
        /// too-short data or any exception while parsing yields null.
        /// </summary>
        private InterfaceMessage Convert(DeviceMessage msg)
        {
            InterfaceMessage intMsg = null;

            if (msg != null && msg.Data != null && msg.Data.Length > 0)
            {
                // The cases with no length check (0x84, 0x86, 0x26, 0x23, 0x24, 0x73) depend on
                // this catch: a packet too short to index throws, and no message results.
                try
                {
                    byte typeCode = msg.Data[0];
                    switch (typeCode)
                    {
                        case 0x85:
                            intMsg = new InterfaceMessage("ClearStoredValues", true); break;
                        case 0x29:
                            if (msg.Data.Length > 1)
                                intMsg = new InterfaceMessage("SetPermMode", OPMMessageUtils.ReadBool(msg.Data[1]));

                            break;
                        case 0x22:
                            if (msg.Data.Length > 1)
                                intMsg = new InterfaceMessage("SetAutoWaveMode", OPMMessageUtils.ReadBool(msg.Data[1]));

                            break;
                        case 0x72:
                            if (msg.Data.Length > 1)
                            {
                                int devTypeValue = System.Convert.ToInt32(msg.Data[1]);
                                // The byte must match a defined DeviceType value; any other value
                                // produces no message.
                                if (Enum.IsDefined(typeof(DeviceType), devTypeValue))
                                {
                                    DeviceType devType = (DeviceType)devTypeValue;
                                    intMsg = new InterfaceMessage("DeviceType", devType);
                                }
                            }
                            break;
                        // Firmware replies carry 0x71, one above the 0x70 request. Bytes 1 and 2
                        // become major and minor; for example, 2 and 7 give "02.07", which parses
                        // as version 2.7.
                        case 0x71:
                            if (msg.Data.Length > 2)
                            {
                                Version v = new Version(string.Format(CultureInfo.InvariantCulture, "{0:D2}.{1:D2}", msg.Data[1], msg.Data[2]));
                                intMsg = new InterfaceMessage("FirmwareVersion", v);
                            }
                            break;
                        case 0x80:
                            // Needs at least 8 bytes: the code plus the 7 serial bytes copied from
                            // indices 1–7.
                            if (msg.Data.Length > 7)
                            {
                                byte[] sn = new byte[7];
                                Array.Copy(msg.Data, 1, sn, 0, 7);
                                intMsg = new InterfaceMessage("SerialNumber", sn);
                            }
                            break;
                        case 0x81:
                            // Needs at least 5 bytes, and the 4 bytes after the code are returned
                            // as the challenge.
                            if (msg.Data.Length > 4)
                            {
                                byte[] challenge = new byte[4];
                                Array.Copy(msg.Data, 1, challenge, 0, 4);
                                intMsg = new InterfaceMessage("UnlockChallenge", challenge);
                            }
                            break;
                        case 0x82:
                            // Any non-zero status byte maps to true.
                            if (msg.Data.Length > 1)
                                intMsg = new InterfaceMessage("Unlock", (msg.Data[1] > 0));
                            break;
                        case 0x21:
                            if (msg.Data.Length > 2)
                                intMsg = new InterfaceMessage("Wavelength", (int)OPMMessageUtils.ReadInt16(msg.Data, 1));

                            break;
                        case 0x41:
                            if (msg.Data.Length > 4)
                                intMsg = new InterfaceMessage("Threshold", (double)OPMMessageUtils.ReadDouble(msg.Data, 1));

                            break;
                        case 0x11:
                            // ParsedReadingValues reads up to index 14, hence the minimum of 15
                            // bytes; the collated buffer has 16.
                            if (msg.Data.Length > 14)
                                intMsg = new InterfaceMessage("ReadingValues", new ParsedReadingValues(msg));

                            break;
                        case 0x84:
                            intMsg = new InterfaceMessage("StoredValueCount", (int)System.Convert.ToInt16(msg.Data[1])); break;
                        case 0x86:
                            intMsg = new InterfaceMessage("RequestStoredValue", new ParsedStoredValue(msg)); break;
                        case 0x26:
                            // Byte 1 is the entry count, and each wavelength is an Int16 starting
                            // at index 2, 4, 6 and so on. The 22-byte collated buffer holds
                            // indices 2–21, enough for ten. Keys are the wavelengths, so a
                            // repeated value makes Dictionary.Add throw and the whole message is
                            // dropped.
                            Dictionary<int, StoredWavelength> wavs = new Dictionary<int, StoredWavelength>();
                            byte[] d = msg.Data;
                            int cnt = System.Convert.ToInt16(d[1]);
                            for (int i = 0; i < cnt * 2; i += 2)
                            {
                                int w = OPMMessageUtils.ReadInt16(d, i + 2);
                                wavs.Add(w, new StoredWavelength(w));
                            }
                            intMsg = new InterfaceMessage("StoredWavelengths", wavs);
                            break;
                        case 0x23:
                            intMsg = new InterfaceMessage("AddStoredWavelength", OPMMessageUtils.ReadBool(msg.Data[1]));
                            break;
                        case 0x24:
                            intMsg = new InterfaceMessage("DelStoredWavelength", OPMMessageUtils.ReadBool(msg.Data[1]));
                            break;
                        case 0x42:
                            intMsg = new InterfaceMessage("IsRefMode", true); break;
                        case 0x31: // StoredTips
                            intMsg = new InterfaceMessage("ButtonPress", true); break;
                        case 0x30: // Releases
                            intMsg = new InterfaceMessage("ButtonRelease", true); break;
                        case 0x43:
                            intMsg = new InterfaceMessage("SetReference"); break;

                        // Calibration replies are passed on raw in HIDResponse. The info object is
                        // constructed with 0 and 0.0, not with decoded values.
                        case 0x51:
                        case 0x52:
                        case 0x53:
                        case 0x54:
                        case 0x55:
                        case 0x56:
                        case 0x57:
                        case 0x58:
                        case 0x5D:
                        case 0x5E:
                        case 0x5F:

                            ResistorCalibrationInfo resistInfo = new ResistorCalibrationInfo(0, 0.0);
                            resistInfo.HIDResponse = msg.Data;
                            intMsg = new InterfaceMessage("SendCalCommand", resistInfo);
                            break;

                        // Handled the same way, but these codes yield a WavelengthCalibrationInfo.
                        case 0x5A:
                        case 0x5B:
                        case 0x5C:

                            WavelengthCalibrationInfo wavInfo = new WavelengthCalibrationInfo(0, 0.0);
                            wavInfo.HIDResponse = msg.Data;
                            intMsg = new InterfaceMessage("SendCalCommand", wavInfo);
                            break;

                        case 0x90:

                            CalibrationValues cal = new CalibrationValues();
                            // Walks 6-byte groups from index 1; each group holds two three-byte
                            // values computed as b0 + b1/100 + b2/10000. For example, bytes 12, 34
                            // and 56 give 12.3456. The 55-byte collated buffer gives nine groups,
                            // at 1, 7 and so on up to 49.
                            for(int i = 1; i < msg.Data.Length; i += 6)
                            {
                                double f = msg.Data[i] + (msg.Data[i + 1] / 100.0) + (msg.Data[i + 2] / 10000.0);
                                double x = msg.Data[i + 3] + (msg.Data[i + 4] / 100.0) + (msg.Data[i + 5] / 10000.0);

                                // Starting from empty lists, the first four groups fill
                                // ResistorValues to eight entries, and the remaining five groups
                                // give WavelengthValues ten.
                                if (cal.ResistorValues.Count < 8)
                                {
                                    cal.ResistorValues.Add(f);
                                    cal.ResistorValues.Add(x);
                                }
                                else
                                {
                                    cal.WavelengthValues.Add(f);
                                    cal.WavelengthValues.Add(x);
                                }
                            }

                            intMsg = new InterfaceMessage("CalibrationValues", cal);
                            break;

                        case 0x73:

                            intMsg = new InterfaceMessage("DevicePowerLevel", System.Convert.ToInt32(msg.Data[1]));
                            break;
                    }
                }
                catch
                { }
            }

            return intMsg;
        }

        /// <summary>
        /// Decodes a stored-value reply (0x86) by fixed byte positions. Properties not set in the
        /// constructor keep their type defaults.
        /// </summary>
        private class ParsedStoredValue : IReadingValues
        {
            public ParsedStoredValue(DeviceMessage message)
            {
                this.Wavelength = OPMMessageUtils.ReadInt16(message.Data, 1);
                // Byte 3 is in units of 10; a value of 27 gives a Frequency of 270.
                this.Frequency = System.Convert.ToInt32(message.Data[3]) * 10;
                this.IsRefMode = message.Data[4] == 1;

                // Any non-zero sign byte makes the reading negative. Bytes 6 and 7 form the whole
                // and hundredths digits; for example, sign 1 with 12 and 5 gives "-12.05", which
                // is -12.05.
                byte sign = message.Data[5];
                this.Reading = System.Convert.ToDouble(string.Format(CultureInfo.InvariantCulture, "{0}{1:D2}.{2:D2}", sign == 0 ? string.Empty : "-", message.Data[6], message.Data[7]), CultureInfo.InvariantCulture);

                this.AuxInfo = new PropertyBag();
            }

            public int Frequency { get; private set; }
            public bool IsAutoWavelength { get; private set; }
            public bool IsWattsMode { get; private set; }
            public bool IsRefMode { get; private set; }
            public bool IsThresholdExceeded { get; private set; }
            public double Reading { get; private set; }
            public ReadingValueType ReadingType { get; private set; }
            public double ResistorValue { get; private set; }
            public double Temperature { get; private set; }
            public int Wavelength { get; private set; }
            public IPropertyBag AuxInfo { get; private set; }
        }

        /// <summary>
        /// Decodes the joined reading buffer by fixed offsets. Byte 8 is not read, and IsWattsMode
        /// is never assigned, so it stays false.
        /// </summary>
        private class ParsedReadingValues : IReadingValues
        {
            public ParsedReadingValues(DeviceMessage msg)
            {
                // Byte 1 is the sign: 0 means positive, and any other value means negative.
                bool pos = msg.Data[1] == 0;

                // Bytes 4–6 give two whole digits and four fraction digits; for example, 3, 45 and
                // 67 give "03.4567", which is 3.4567 (or -3.4567 when negative).
                string readingStr = string.Format(CultureInfo.InvariantCulture, "{0}{1:D2}.{2:D2}{3:D2}", pos ? "" : "-", msg.Data[4], msg.Data[5], msg.Data[6]);
                this.Reading = System.Convert.ToDouble(readingStr, CultureInfo.InvariantCulture);

                // Bytes 2 and 3 are joined around a decimal point with no padding; for example, 23
                // and 7 give 23.7.
                string tempStr = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", msg.Data[2], msg.Data[3]);
                this.Temperature = System.Convert.ToDouble(tempStr, CultureInfo.InvariantCulture);

                // Frequency is in units of 10, as in ParsedStoredValue.
                this.Frequency = System.Convert.ToInt32(msg.Data[7]) * 10;

                // The raw byte is taken as the resistor value, with no scaling.
                this.ResistorValue = msg.Data[9];

                this.Wavelength = OPMMessageUtils.ReadInt16(msg.Data, 10);

                // Each flag is true only when its byte is exactly 1; any other value reads as
                // false.
                this.IsThresholdExceeded = msg.Data[12] == 1;

                this.IsAutoWavelength = msg.Data[13] == 1;

                this.IsRefMode = msg.Data[14] == 1;

                this.ReadingType = ReadingValueType.Unknown;

                this.AuxInfo = new PropertyBag();
            }

            public int Frequency { get; private set; }

            public bool IsAutoWavelength { get; private set; }

            public bool IsRefMode { get; private set; }

            public bool IsWattsMode { get; private set; }

            public bool IsThresholdExceeded { get; private set; }

            public double Reading { get; private set; }

            public ReadingValueType ReadingType { get; private set; }

            public double ResistorValue { get; private set; }

            public double Temperature { get; private set; }

            public int Wavelength { get; private set; }

            public IPropertyBag AuxInfo { get; private set; }
        }

        /// <summary>
        /// Neither code has a case in CollateMessageBytes or Convert. Such packets pass through
        /// collation unchanged, Convert returns null for them, and no event is raised.
        /// </summary>
        private const byte BluetoothModuleInfo = 0x79;
        private const byte BluetoothName = 0x87;
    }
}
