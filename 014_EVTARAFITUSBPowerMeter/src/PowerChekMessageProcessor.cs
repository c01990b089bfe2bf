/*
 * Converts between named interface messages and raw byte packets exchanged with a meter device.
 * Going out, ProcessMessage(InterfaceMessage) maps the MessageType string to a packet and raises
 * DeviceMessageReady; when the packet has parameters, byte 0 repeats the type code. Coming in,
 * ProcessMessage(DeviceMessage) passes each packet through CollateMessageBytes. That method joins
 * the fragments of multi-part replies in the shared _msgBytes buffer and returns null until a
 * reply is complete. Convert then decodes the finished buffer into an InterfaceMessage, which goes
 * out through InterfaceMessageReady. All multi-part replies share one buffer, so the fragments of
 * one reply must arrive in order and not interleave with another's.
 */
using EVTARA.FIT.Devices;
using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons.Collections;

	using System.Text;

namespace EVTARA.FIT.USBPowerMeter {
    /// <summary>
    /// Translates device messages to interface messages and vice versa
    /// </summary>
    class PowerChekMessageProcessor : IMessageProcessor {
        // Multi-part message type codes
        const byte ReadingPartA = 0x11;
        const byte ReadingPartB = 0x12;
        /// <summary>
        /// CollateMessageBytes joins fragments only for packets whose byte 0 equals StoredWavsA,
        /// StoredTips, BluetoothModuleInfo or BluetoothName; any other code is handled as a
        /// complete packet.
        /// </summary>
        const byte StoredWavsA = 0x26;
        const byte StoredWavsB = 0x27;
        const byte StoredWavsC = 0x28;
        const byte StoredTips = 0x31;
        const byte BluetoothModuleInfo = 0x79;
        const byte BluetoothName = 0x87;

        private byte _nextTypeCode;

        /// <summary>
        /// Processes internal messages into PowerChek device messages
        /// </summary>
        /// <param name="intMsg">Interface message</param>
        public void ProcessMessage(InterfaceMessage intMsg)
        {
            // devMsg stays null in three cases: an unknown type, a null or wrongly typed Data
            // where a case checks it, or any step that throws before the assignment. The finally
            // block then raises nothing.
            DeviceMessage devMsg=null;
            try
            {
                byte[] data=null;
                // Requests without parameters send only the type code. Requests with parameters
                // build a payload whose byte 0 equals the type code passed to DeviceMessage, so
                // the code appears both in the message and at the start of its data.
                switch ((string)intMsg.MessageType)
                {
                    // StoredValueCount
                    case "StoredValueCount":
                        devMsg=new DeviceMessage(0x84);
                        break;
                    // RequestStoredValue
                    case "RequestStoredValue":
                        if(intMsg.Data!=null)
                        {
                            data = new byte[2];
                            data[0] = 0x86;
                            // The (byte) cast unboxes, so Data must be a boxed byte; an int or any
                            // other type throws InvalidCastException, which is caught, and no
                            // packet is sent.
                            data[1] = (byte)intMsg.Data;
                            devMsg = new DeviceMessage((byte)0x86,data);
                        }
                        break;
                    // BluetoothEnableModule
                    case "BluetoothEnableModule":
                        // Payload is the type code, then 1 or 0 for Enable, then Mode as given.
                        if(intMsg.Data!=null&&intMsg.Data as BluetoothEnableMode!=null)
                        {
                              BluetoothEnableMode btMode = intMsg.Data as BluetoothEnableMode;
                              data = new byte[3];
                              data[0] = 0xAB;
                              data[1] = (byte)(btMode.Enable ? 0x01 : 0x00);
                              data[2] = btMode.Mode;
                              devMsg = new DeviceMessage((byte)0xAB, data);
                        }
                        break;
                    // ClearStoredValues
                    case "ClearStoredValues":
                        devMsg=new DeviceMessage(0x85);
                        break;
                    // GetWaveRef
                    case "GetWaveRef":
                        if(intMsg.Data!=null)
                        {
                            data = new byte[3];
                            data[0] = 0x46;
                            // Convert.ToInt16 accepts any convertible number but throws
                            // OverflowException outside -32768..32767, and the catch turns that
                            // into no packet. BitConverter writes host byte order, so on a
                            // little-endian host 1310 (0x051E) gives data {0x46, 0x1E, 0x05}.
                            byte[] waveData = BitConverter.GetBytes(System.Convert.ToInt16(intMsg.Data));
                            Array.Copy(waveData, 0, data, 1, waveData.Length);
                            devMsg = new DeviceMessage((byte)0x46, data);
                        }
                        break;
                    // GetLowLimit
                    case "GetLowLimit":
                        if(intMsg.Data!=null)
                        {
                            data = new byte[3];
                            data[0] = 0x48; 
                            // Same three-byte layout as GetWaveRef; only the type code differs.
                            byte[] waveData = BitConverter.GetBytes(System.Convert.ToInt16(intMsg.Data));
                            Array.Copy(waveData, 0, data, 1, waveData.Length);
                            devMsg = new DeviceMessage((byte)0x48, data);
                        }
                        break;
                    // SetWaveRef
                    case "SetWaveRef":
                        if(intMsg.Data!=null)
                        {
                            // Seven-byte layout: type code, Int16 wavelength at bytes 1-2,
                            // single-precision Reference at bytes 3-6. If Data is not
                            // WavelengthProperties, the break leaves devMsg null and nothing is
                            // sent.
                            data = new byte[7];
                            data[0] = 0x45;
                            WavelengthProperties wavRef = intMsg.Data as WavelengthProperties;
                            if(wavRef==null)
                                break;
                            byte[] waveData = BitConverter.GetBytes(System.Convert.ToInt16(wavRef.Wavelength));
                            byte[] valData = BitConverter.GetBytes(System.Convert.ToSingle(wavRef.Reference));
                            Array.Copy(waveData, 0, data, 1, 2);
                            Array.Copy(valData, 0, data, 3, 4);
                            devMsg = new DeviceMessage((byte)0x45, data);
                        }
                        break;
                    // SetLowLimit
                    case "SetLowLimit":
                        if(intMsg.Data!=null)
                        {
                            // Same layout as SetWaveRef, with Limit in bytes 3-6.
                            data = new byte[7];
                            data[0] = 0x47;
                            WavelengthProperties wavLimit = intMsg.Data as WavelengthProperties;
                            if(wavLimit==null)
                                break;
                            byte[] waveData = BitConverter.GetBytes(System.Convert.ToInt16(wavLimit.Wavelength));
                            byte[] valData = BitConverter.GetBytes(System.Convert.ToSingle(wavLimit.Limit));
                            Array.Copy(waveData, 0, data, 1, 2);
                            Array.Copy(valData, 0, data, 3, 4);
                            devMsg = new DeviceMessage((byte)0x47, data);
                        }
                        break;
                    // BluetoothStatus
                    case "BluetoothStatus":
                        devMsg = new DeviceMessage((byte)0x80);
                        break;
                    // DeviceType
                    case "DeviceType":
                        devMsg=new DeviceMessage((byte)0x72);
                        break;
                    // FirmwareVersion
                    case "FirmwareVersion":
                        devMsg = new DeviceMessage((byte)0x70);
                        break;
                    // SerialNumber
                    case "SerialNumber":
                        devMsg = new DeviceMessage((byte)0x78);
                        break;
                    // UnlockChallenge
                    case "UnlockChallenge":
                        devMsg = new DeviceMessage((byte)0x81);
                        break;
                    // Unlock
                    case "Unlock":
                        // Data must be a byte array of at least seven bytes. A null or shorter
                        // array makes Array.Copy throw, so no packet is sent; bytes after the
                        // seventh are ignored.
                        data = new byte[8];
                        data[0] = 0x82;
                        Array.Copy((byte[])intMsg.Data,0,data,1,7);
                        devMsg = new DeviceMessage((byte)0x82,data);
                        break;
                    // Wavelength
                    case "Wavelength":
                        // Null Data sends a query with the type code only. A value sends the set
                        // command with the Int16 in bytes 1-2. Convert decodes the replies to both
                        // codes the same way.
                        if(intMsg.Data==null)
                        {
                            devMsg = new DeviceMessage((byte)0x21);
                        }
                        else
                        {
                            data = new byte[3];
                            data[0] = 0x20;
                            byte[] waveData = BitConverter.GetBytes(System.Convert.ToInt16(intMsg.Data));
                            Array.Copy(waveData,0,data,1,waveData.Length);
                            devMsg=new DeviceMessage((byte)0x20,data);
                        }
                        break;
                    // ReadingValues
                    case "ReadingValues":
                        devMsg = new DeviceMessage(0x11);
                        break;
                    // SetAutoWaveMode
                    case "SetAutoWaveMode":
                        if(intMsg.Data!=null)
                        {
                            data = new byte[2];
                            data[0] = 0x22;
                            // Data must be a boxed bool; the cast throws otherwise and nothing is
                            // sent.
                            data[1] = (bool)intMsg.Data ? (byte)0x01 : (byte)0x00;
                            devMsg = new DeviceMessage((byte)0x22,data);
                        }
                        break;
                    // IsRefMode
                    case "IsRefMode":
                        if(intMsg.Data!=null)
                        {
                            data=new byte[2];
                            data[0]=0x42;
                            data[1]=(bool)intMsg.Data ? (byte)0x01 : (byte)0x00;
                            devMsg=new DeviceMessage((byte)0x42,data);
                        }
                        break;
                    // StoredWavelengths
                    case "StoredWavelengths":
                        devMsg = new DeviceMessage((byte)0x26);
                        break;
                    // AddTip1
                    case "AddTip1":
                        // One tip goes out as three 8-byte packets, all with type 0x29 and a part
                        // number 1-3 in byte 1. This first part carries the offset in bytes 2-5
                        // and the name length in byte 6; byte 7 stays zero.
                        if(intMsg.Data!=null&&intMsg.Data as StoredTip!=null)
                        {
                            StoredTip tip=intMsg.Data as StoredTip;
                            data = new byte[8]; // No wavelength support yet, so we do not need 16-bytes
                            data[0] = 0x29;
                            data[1] = 0x01;
                            byte[] valData = BitConverter.GetBytes(tip.Offest);
                            // The offset is copied only when it serializes to four bytes;
                            // otherwise bytes 2-5 stay zero.
                            if(valData.Length==4)
                                Array.Copy(valData,0,data,2,valData.Length);
                            // Name length is the character count. A null Name throws, and a length
                            // above 255 overflows Convert.ToByte; in either case no packet is
                            // sent.
                            data[6] = System.Convert.ToByte(tip.Name.Length);
                            devMsg = new DeviceMessage((byte)0x29,data);
                        }
                    break;
                    // AddTip2
                    case "AddTip2":
                        if(intMsg.Data!=null&&intMsg.Data as StoredTip!=null)
                        {
                            StoredTip tip=intMsg.Data as StoredTip;
                            data = new byte[8]; // No wavelength support yet, so we do not need 16-bytes
                            data[0] = 0x29;
                            data[1] = 0x02;
                            // Part 2 carries name bytes 0-5 in packet bytes 2-7. The j limit stops
                            // the copy after six bytes, and a shorter name leaves zeros.
                            byte[] nameData = System.Text.Encoding.ASCII.GetBytes(tip.Name);
                            int j = 2;
                            for(int i=0;i<nameData.Length;i++)
                            {
                                if(j>=8)
                                {
                                    break;
                                }
                                data[j]=nameData[i];
                                j++;
                            }

                            devMsg = new DeviceMessage((byte)0x29,data);
                        }
                    break;
                    // AddTip3
                    case "AddTip3":
                        if(intMsg.Data!=null&&intMsg.Data as StoredTip!=null)
                        {
                            StoredTip tip=intMsg.Data as StoredTip;
                            data = new byte[8]; // No wavelength support yet, so we do not need 16-bytes
                            data[0] = 0x29;
                            data[1] = 0x03;
                            byte[] nameData = System.Text.Encoding.ASCII.GetBytes(tip.Name);
                            int j = 2;
                            // Part 3 carries name bytes 6-11, and a name of six or fewer bytes
                            // leaves the payload zero. Example: "ABCDEFGHIJ" gives length 10 in
                            // part 1, "ABCDEF" in part 2, and "GHIJ" plus two zero bytes in part
                            // 3. Name bytes after the twelfth are never sent.
                            if(nameData.Length>6)
                            {
                                for(int i=6;i<nameData.Length;i++)
                                {
                                    if(j>=8)
                                    {
                                        break;
                                    }
                                    data[j]=nameData[i];
                                    j++;
                                }
                            }
                            devMsg = new DeviceMessage((byte)0x29,data);
                        }
                    break;
                    // ManufacturingDate
                    case "ManufacturingDate":
                        devMsg = new DeviceMessage((byte)0x74);
                        break;
                    // ProductInfo
                    case "ProductInfo":
                        devMsg = new DeviceMessage((byte)0x76);
                        break;
                    // DeleteTips
                    case "DeleteTips":
                        devMsg = new DeviceMessage((byte)0x30);
                        break;
                    // StoredTips
                    case "StoredTips":
                        devMsg = new DeviceMessage((byte)0x31);
                        break;
                    // BTModuleInfo
                    case "BTModuleInfo":
                        devMsg = new DeviceMessage((byte)0x79);
                        break;
                    // BluetoothName
                    case "BluetoothName":
                        devMsg = new DeviceMessage((byte)0x87);
                        break;
                    // AddStoredWavelength
                    case "AddStoredWavelength":
                        if(intMsg.Data!=null)
                        {
                            data = new byte[3];
                            data[0] = 0x23;
                            byte[] waveData = BitConverter.GetBytes(System.Convert.ToInt16(intMsg.Data));
                            Array.Copy(waveData,0,data,1,waveData.Length);
                            devMsg=new DeviceMessage((byte)0x23,data);
                        }
                        break;
                    // DelStoredWavelength
                    case "DelStoredWavelength":
                        if(intMsg.Data!=null)
                        {
                            data = new byte[3];
                            data[0] = 0x24;
                            byte[] waveData = BitConverter.GetBytes(System.Convert.ToInt16(intMsg.Data));
                            Array.Copy(waveData,0,data,1,waveData.Length);
                            devMsg=new DeviceMessage((byte)0x24,data);
                        }
                        break;
                    // SetReference
                    case "SetReference":
                        devMsg = new DeviceMessage((byte)0x43);
                        break;
                    // BootDevice
                    case "BootDevice":
                        devMsg = new DeviceMessage((byte)0xAA);
                        break;
                    // PowerChekScreenCal
                    case "PowerChekScreenCal":
                        devMsg = new DeviceMessage((byte)0xB2);
                        break;
                    // CalibrationValues
                    case "CalibrationValues":
                        devMsg = new DeviceMessage((byte)0x90);
                        break;
                    // DevicePowerLevel
                    case "DevicePowerLevel":
                        devMsg = new DeviceMessage((byte)0x73);
                        break;
                    // Echo
                    case "Echo":
                        // Anything other than a byte array becomes seven zero bytes. The copy
                        // takes at most seven bytes, so longer input is cut and shorter input
                        // leaves zeros in the eight-byte packet.
                        byte[] echoData = intMsg.Data as byte[];
                        if(echoData==null)
                            echoData = new byte[7];
                        data=new byte[8];
                        data[0]=0xAC;
                        Array.Copy(echoData,0,data,1,Math.Min(echoData.Length,7));
                        devMsg = new DeviceMessage((byte)0xAC,data);
                        break;
                    // SetPowerUnits
                    case "SetPowerUnits":
                        data = new byte[8];
                        data[0] = 0x41;
                        // Convert.ToByte turns a null Data into 0 and throws for values outside
                        // 0..255; bytes 2-7 of the eight-byte packet stay zero.
                        data[1] = System.Convert.ToByte(intMsg.Data);
                        devMsg = new DeviceMessage((byte)0x41,data);
                        break;
                    // FrozenReadings
                    case "FrozenReadings":
                        devMsg = new DeviceMessage((byte)0xc0);
                        break;
                    // FreezeReadings
                    case "FreezeReadings":
                        // Freeze and unfreeze share type 0xC1 and differ only in byte 1 (1 or 0).
                        data = new byte[2];
                        data[0] = 0xc1;
                        data[1] = 0x01;
                        devMsg = new DeviceMessage((byte)0xc1,data);
                        break;
                    // UnfreezeReadings
                    case "UnfreezeReadings":
                        data = new byte[2];
                        data[0] = 0xc1;
                        data[1] = 0x00;
                        devMsg = new DeviceMessage((byte)0xc1,data);
                        break;
                    // SelectedTipIndex
                    case "SelectedTipIndex":
                        // Null Data queries the selected index, and the 0x28 reply carries it. A
                        // value sets the index with 0x27, whose reply Convert turns into a bool.
                        if(intMsg.Data==null)
                        {
                            devMsg = new DeviceMessage((byte)0x28);
                        }
                        else
                        {
                            data = new byte[2];
                            data[0] = 0x27;
                            data[1] = System.Convert.ToByte(intMsg.Data);
                            devMsg = new DeviceMessage((byte)0x27,data);
                        }
                        break;
                    // Reset
                    case "Reset":
                        devMsg = new DeviceMessage((byte)0xad);
                        break;
                }
            }
            catch { }
            finally
            {
                // This runs from finally, so it also runs after an exception. It raises only when
                // a packet was fully built and a handler is attached.
                if(devMsg!=null && DeviceMessageReady != null)
                    DeviceMessageReady(this, new DeviceMessageEventArgs(devMsg));
            }
        }

		/// <summary>
		/// Raised when a DeviceMessage is ready for parsing and sending to the device
		/// </summary>
		public event EventHandler<DeviceMessageEventArgs> DeviceMessageReady;

		/// <summary>
		/// Processes messages from PowerChek into internal messaging
		/// </summary>
		/// <param name="deviceMsg">DeviceMessage</param>
		public void ProcessMessage(DeviceMessage deviceMsg)
		{
			// collate messages
			byte[] messageBytes=CollateMessageBytes(deviceMsg.Data);
			// raise the event
			if (messageBytes != null) {
				// CollateMessageBytes returns null while fragments are pending, so nothing is
				// raised until the last one arrives. The joined buffer's byte 0 becomes the type
				// code and the whole buffer becomes the data, which is why Convert reads the code
				// from byte 0.
				InterfaceMessage message=Convert (new DeviceMessage (messageBytes [0], messageBytes));
				if (message != null) {
					if (InterfaceMessageReady != null)
						InterfaceMessageReady (this, new InterfaceMessageEventArgs (message));
				}
			}
		}

		/// <summary>
		/// Raised when a InterfaceMessage is ready from conversion of DeviceMessage
		/// </summary>
		public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReady;

		/// <summary>
		/// Holds the reply being assembled between calls. Fragment 1 allocates it, middle fragments
		/// copy into it, and the last fragment returns it and resets it to null. A later fragment
		/// arriving while it is null makes Array.Copy throw, and CollateMessageBytes does not catch
		/// that.
		/// </summary>
		private byte[] _msgBytes;
		/// <summary>
		/// Returns one of three things: the packet unchanged for single-packet types, null while a
		/// multi-part reply is incomplete, or the assembled buffer when its last part arrives. Byte
		/// 1 of each fragment is its sequence number, starting at 1.
		/// </summary>
		private byte[] CollateMessageBytes(byte[] data)
		{
			byte[] returnData=null;
			byte typeCode=data [0];
			int arrayStart;
			switch(typeCode)
			{
				// StoredWavsA => StoredWavelengths
				case StoredWavsA:
					// Two-part reply. Part 1 allocates twice its own length and is stored whole.
					// Part 2 drops its two header bytes and writes the remaining length-2 bytes
					// starting at offset length-1. With 16-byte packets the buffer is 32 bytes:
					// part 1 fills 0-15, and part 2's bytes 2-15 land at 15-28, overwriting part
					// 1's last byte. Any other byte 1 returns null and leaves the buffer as it is.
					if (data [1] == 0x01) {
						_msgBytes = new byte[data.Length * 2];
						Array.Copy (data, 0, _msgBytes, 0, data.Length);
					} else if (data [1] == 0x02) {
						Array.Copy (data, 2, _msgBytes, data.Length - 1, data.Length - 2);
						returnData = _msgBytes;
						_msgBytes = null;
					}
					break;
				// StoredTips
				case StoredTips:
					// Fragment 1 carries the tip count in byte 2, and each tip follows in its own
					// fragment. The buffer therefore holds 16*(count+1) bytes, and fragment n is
					// copied at (n-1)*16. A fragment longer than 16 bytes overruns the buffer, and
					// the copy throws.
					int totalTips=data [2];
					int sequence = data [1];
					int start = (sequence - 1) * 16;
					switch (sequence) {
						case 1:
							// set up the array
							_msgBytes = new byte[16 * (totalTips+1)];
							Array.Copy (data, 0, _msgBytes, 0, data.Length);
							break;
						case 2:
						case 3:
						case 4:
						case 5:
						case 6:
						case 7:
						case 8:
						case 9:
						case 10:
						case 11:
							Array.Copy (data, 0, _msgBytes, start, data.Length);
							break;
					}
					// The reply is complete when the sequence number is one more than the stored
					// count. Example: 3 tips give a 64-byte buffer, and fragment 4 (copied at 48)
					// completes it because 3 == 4-1. With 0 tips, fragment 1 completes at once.
					// Sequence numbers above 11 are not copied.
					if (_msgBytes != null && _msgBytes [2] == data [1] - 1) {
						returnData = _msgBytes;
						_msgBytes = null;
					}
					break;
				// Bluetooth module info
				case BluetoothModuleInfo:
					// Seven fragments, each placed at (seq-1)*length. With 16-byte packets the
					// buffer is 112 bytes and fragment 3 starts at 32; fragment 7 completes the
					// reply. typeCode is reused here to hold the sequence number.
					arrayStart = (data [1]-1) * data.Length;
					typeCode=data [1];
					switch (typeCode)
					{
						case 1:
							_msgBytes = new byte[data.Length * 7];
							Array.Copy (data, 0, _msgBytes, 0, data.Length);
							break;
						case 2:
						case 3:
						case 4:
						case 5:
						case 6:
						case 7:
							Array.Copy(data,0,_msgBytes,arrayStart,data.Length);
							if(data[1]==7)
							{
								returnData=_msgBytes;
								_msgBytes=null;
							}
							break;
					}
					break;
				// BluetoothName
				case BluetoothName:
					// Same scheme with two fragments: the buffer is twice the packet length, and
					// fragment 2, copied at offset length, completes it.
					arrayStart = (data [1]-1) * data.Length;
					typeCode=data [1];
					switch (typeCode)
					{
						case 1:
							_msgBytes = new byte[data.Length * 2];
							Array.Copy (data, 0, _msgBytes, 0, data.Length);
							break;
						case 2:
							Array.Copy(data,0,_msgBytes,arrayStart,data.Length);
							returnData=_msgBytes;
							_msgBytes=null;
							break;
					}
					break;
				default:
					returnData=data;
					break;
			}
			return returnData;
		}
		/// <summary>
		/// Decodes by byte 0; most replies carry their status or value from byte 2 on. Any
		/// exception, such as reading past a short buffer, an invalid date or a duplicate key, is
		/// swallowed and yields null. Unknown codes also return null, and in all these cases the
		/// caller raises no event.
		/// </summary>
		private InterfaceMessage Convert(DeviceMessage msg)
		{
			InterfaceMessage interfaceMessage = null;
			try
			{
				byte packetCode = msg.Data[0];
				
				switch(packetCode)
				{
					// ProductInfo
					case 0x76:
						// Two Int16 values from bytes 2-3 and 4-5, in host byte order.
						interfaceMessage=new InterfaceMessage("ProductInfo",new PowerChekProductInfo(BitConverter.ToInt16(msg.Data,2),BitConverter.ToInt16(msg.Data,4)));
						break;
					// ManufacturingDate
					case 0x74:
						// The year is the UInt16 at bytes 4-5, the month is byte 2 and the day is
						// byte 3. A zero or out-of-range part makes DateTime throw, and the reply
						// is dropped.
						interfaceMessage=new InterfaceMessage("ManufacturingDate",new System.DateTime((int)BitConverter.ToUInt16(msg.Data,4),(int)msg.Data[2],(int)msg.Data[3]));
						break;
					// ClearStoredValues
					case 0x85:
						interfaceMessage=new InterfaceMessage("ClearStoredValues",true);
						break;
					// SetAutoWaveMode
					case 0x22:
						if(msg.Data.Length>1)
							interfaceMessage=new InterfaceMessage("SetAutoWaveMode",OPMMessageUtils.ReadBool(msg.Data[2]));
						break;
					// DeviceType
					case 0x72:
						if(msg.Data.Length>1)
						{
							int deviceTypeCode=System.Convert.ToInt32(msg.Data[2]);
							// A code with no DeviceType member leaves the result null rather than
							// producing an undefined enum value.
							if(Enum.IsDefined(typeof(DeviceType),deviceTypeCode))
							{
								DeviceType deviceType=(DeviceType)deviceTypeCode;
							    interfaceMessage = new InterfaceMessage("DeviceType", deviceType);
							}
						}
						break;
					// FirmwareVersion
					case 0x70:
						// Major, minor and build come from bytes 2-4, and the revision from the
						// Int16 at bytes 5-6. A negative revision makes the Version constructor
						// throw, so the reply is dropped.
						Version fwVersion = new Version(msg.Data[2],msg.Data[3], msg.Data[4],BitConverter.ToInt16(msg.Data,5));
						interfaceMessage=new InterfaceMessage("FirmwareVersion", fwVersion);
						break;
					// SerialNumber
					case 0x78:
						if(msg.Data.Length>6)
						{
							byte[] snData=new byte[4];
							// Bytes 2-5 are passed on raw, not converted to a number.
							Array.Copy(msg.Data,2,snData,0,4);
							interfaceMessage = new InterfaceMessage("SerialNumber", snData);
						}
						break;
					// BluetoothStatus
					case 0x80:
						if(msg.Data.Length>1)
					    {
						    int bteCode=System.Convert.ToInt32(msg.Data[2]);
						    if(Enum.IsDefined(typeof(PowerChekBluetoothStatus),bteCode))
						    {
							    PowerChekBluetoothStatus bteStatus=(PowerChekBluetoothStatus)bteCode;
							    interfaceMessage = new InterfaceMessage("BluetoothStatus",bteStatus);
						    }
						}
						break;
					// UnlockChallenge
					case 0x81:
						if(msg.Data.Length>4)
						{
							byte[] ucData = new byte[4];
							Array.Copy(msg.Data,2,ucData,0,4);
							interfaceMessage = new InterfaceMessage("UnlockChallenge", ucData);
						}
						break;
					// Unlock
					case 0x82:
						if(msg.Data.Length>1)
							interfaceMessage=new InterfaceMessage("Unlock",(msg.Data[2]>0));
						break;
					// Wavelength
					case 0x20:
					case 0x21:
						if(msg.Data.Length>2)
							interfaceMessage=new InterfaceMessage("Wavelength",(int)BitConverter.ToInt16(msg.Data,2));
						break;
					// ReadingValues
					case 0x11:
						// ParsedReadingValues reads up to byte 14, hence the length check.
						if(msg.Data.Length>14)
							interfaceMessage = new InterfaceMessage("ReadingValues", new ParsedReadingValues(msg));
						break;
					// StoredValueCount
					case 0x84:
						interfaceMessage=new InterfaceMessage("StoredValueCount",(int)System.Convert.ToInt16(msg.Data[2]));
						break;
					// RequestStoredValue
					case 0x86:
						// ParsedStoredValue uses the reading layout but subtracts the reference
						// when in reference mode.
						interfaceMessage=new InterfaceMessage("RequestStoredValue", new ParsedStoredValue(msg));
						break;
					// StoredWavelengths
					case 0x26:
					    Dictionary<int,StoredWavelength> waves=new Dictionary<int,StoredWavelength>();
					    byte[] data = msg.Data;
						int totalWaves = System.Convert.ToInt16(data[2]);
						// Byte 2 holds the count, and the wavelengths are Int16 values read at
						// offsets 3, 5, 7 and so on; a count of 3 reads bytes 3-4, 5-6 and 7-8. A
						// repeated wavelength makes Dictionary.Add throw, and the whole reply is
						// dropped.
						for(int i=1;i<totalWaves*2;i+=2)
						{
							int wave =BitConverter.ToInt16(data,i+2);
							waves.Add(wave,new StoredWavelength(wave));
						}
					    interfaceMessage=new InterfaceMessage("StoredWavelengths",waves);
						break;
					// AddTip1
					case 0x29:
						string messageType=null;
						// Byte 1 repeats the part number of the outgoing tip packet, so the reply
						// is reported under the matching message type. The payload is true only
						// when byte 2 is 1, and other part numbers produce no message.
						switch(msg.Data[1])
						{
							case 0x01:
								messageType="AddTip1";
								break;
							case 0x02:
								messageType="AddTip2";
								break;
						    case 0x03:
							    messageType="AddTip3";
                                Console.WriteLine(">>>> OPMMessageTypes.AddTip3");
							    break;
						}
						if(messageType!=null)
							interfaceMessage=new InterfaceMessage(messageType,msg.Data[2]==1);
						break;
					// DeleteTips
					case 0x30:
						interfaceMessage=new InterfaceMessage("DeleteTips",msg.Data[2]==1);
						break;
					// BluetoothName
					case 0x87:
						// The joined name reply spans two 16-byte blocks. Block 1 gives the name
						// length in byte 2 and up to 13 name bytes (3-15); block 2 adds up to 7
						// more (bytes 2-8), allowing at most 20 characters. Example: length 17
						// takes 13 bytes from block 1 and 4 from block 2. The string is built only
						// when block 2 is reached.
						if(msg.Data.Length>=32)
						{
							
							List<Byte> nameData=new List<byte>();
							int nameLength=0;
							for (int b=0;b<msg.Data.Length/16;b++)
							{
								int fragStart = b*16;
								switch (msg.Data[fragStart+1])
								{
									case 1:
										nameLength = msg.Data[fragStart+2];
										for (int i=3;nameData.Count<nameLength&&i<16;i++)
										{
											nameData.Add(msg.Data[fragStart+i]);
										}
										break;
									case 2:
										for (int i=2;nameData.Count<nameLength&&i<9;i++)
										{
											nameData.Add(msg.Data[fragStart+i]);
										}
										interfaceMessage=new InterfaceMessage("BluetoothName",Encoding.ASCII.GetString(nameData.ToArray()));
										break;
									default:
										break;
								}
							}
						}
						break;
					// BTModuleInfo
					case 0x79:
						PowerChekBTModuleInfo bluetoothInfo= new PowerChekBTModuleInfo();
						int bidLength=0;
						List<Byte> bidData=new List<byte>();
						
						// Walks the joined buffer in 16-byte blocks, keyed by byte 1 of each
						// block. Blocks 1 and 7 hold length-prefixed ASCII strings. The controller
						// ID starts with its length in block 2, then continues through blocks 3-5
						// (14 bytes each) and block 6 (5 bytes), for at most 13+42+5 = 60 bytes.
						for (int b=0;b<msg.Data.Length/16;b++)
						{
							int fragStart = b*16;
							switch (msg.Data[fragStart+1])
							{
								case 1:
									int daLength = msg.Data[fragStart+2];
									bluetoothInfo.DeviceAddress= Encoding.ASCII.GetString(msg.Data,(fragStart+3),daLength);
									break;
								case 2:
									bidLength = msg.Data[fragStart+2];
									for (int i=3;bidData.Count<bidLength&&i<16;i++)
									{
										bidData.Add(msg.Data[fragStart+i]);
									}
									break;
								case 3:
								case 4:
								case 5:
									for (int i=2;bidData.Count<bidLength&&i<16;i++)
									{
										bidData.Add(msg.Data[fragStart+i]);
									}
									break;
								case 6:
									for (int i=2;bidData.Count<bidLength&&i<7;i++)
									{
										bidData.Add(msg.Data[fragStart+i]);
									}
									// ControllerID is set only when all announced bytes have
									// arrived. The firmware version is always formatted as "a.b"
									// from bytes 7 and 8 of block 6.
									if(bidData.Count==bidLength)
										bluetoothInfo.ControllerID=System.Text.Encoding.ASCII.GetString(bidData.ToArray());
									bluetoothInfo.FirmwareVersion=String.Format("{0}.{1}",msg.Data[fragStart+7],msg.Data[fragStart+8]);
									break;
								case 7:
									int fbLength = msg.Data[fragStart+2];
									bluetoothInfo.FirmwareBuild= Encoding.ASCII.GetString(msg.Data,(fragStart+3),fbLength);
									break;
								default:
									break;
							}
						}
						// The info object is returned even when blocks were missing; those
						// properties stay unset.
						interfaceMessage= new InterfaceMessage("BTModuleInfo",bluetoothInfo);
						break;
					// StoredTips
					case 0x31:
						List<StoredTip> tips=new List<StoredTip>();
						byte[] bytes = msg.Data;
						// Tip records start at offset 16, after the header block, one every 16
						// bytes. The name is in bytes 2-13, up to the first zero byte (all 12 if
						// there is none). The offset is a half-precision value at bytes 14-15,
						// rounded to two decimals. Tip 1 therefore reads its name from bytes 18-29
						// and its offset from 30-31.
						int tipCount = System.Convert.ToInt16(bytes[2]);
						for (int i = 1; i <= tipCount; i++)
						{
							int start = i * 16;
							int nameEnd = System.Array.IndexOf(bytes,(byte)0x00,start+2,12);
							int nameLength = (nameEnd < 0 ? 12 : nameEnd - (start+2));
							String name = System.Text.Encoding.ASCII.GetString(bytes, start + 2, nameLength);
							float offset = System.Convert.ToSingle(System.Math.Round(Half.ToHalf(bytes,start+14),2));
							tips.Add(new StoredTip(name,offset));
						}
						interfaceMessage=new InterfaceMessage("StoredTips",tips);
						break;
					// GetLowLimit
					case 0x48:
						// Only a true status in byte 2 yields a result: the limit, taken as the
						// float at bytes 3-6. Otherwise the result is null and no event is raised.
						if(OPMMessageUtils.ReadBool(msg.Data[2]))
						  interfaceMessage = new InterfaceMessage("GetLowLimit",System.Convert.ToDouble(BitConverter.ToSingle(msg.Data,3)));
						break;
					// BluetoothEnableModule
					case 0xAB:
						// Only the enable flag in byte 2 is decoded; the mode byte sent out is not
						// read back.
						interfaceMessage= new InterfaceMessage("BluetoothEnableModule", new BluetoothEnableMode(OPMMessageUtils.ReadBool(msg.Data[2])));
						break;
					// SetLowLimit
					case 0x47:
						// This case and the acknowledgements after it report only the boolean
						// status in byte 2.
						interfaceMessage=new InterfaceMessage("SetLowLimit",OPMMessageUtils.ReadBool(msg.Data[2]));
						break;
					// SetWaveRef
					case 0x45:
						interfaceMessage=new InterfaceMessage("SetWaveRef",OPMMessageUtils.ReadBool(msg.Data[2]));
						break;
					// GetWaveRef
					case 0x46:
						interfaceMessage=new InterfaceMessage("GetWaveRef",OPMMessageUtils.ReadBool(msg.Data[2]));
						break;
					// AddStoredWavelength
					case 0x23:
						interfaceMessage=new InterfaceMessage("AddStoredWavelength",OPMMessageUtils.ReadBool(msg.Data[2]));
						break;
					// DelStoredWavelength
					case 0x24:
						interfaceMessage=new InterfaceMessage("DelStoredWavelength",OPMMessageUtils.ReadBool(msg.Data[2]));
						break;
					// IsRefMode
					case 0x42:
						// Reported as true whatever the packet contains.
						interfaceMessage=new InterfaceMessage("IsRefMode",true);
						break;
					// PowerChekScreenCal
					case 0xB2:
						// Byte 1 tells the start reply from the completion notice; byte 2 equal to
						// 1 gives true.
						switch(msg.Data[1])
						{
							case 0x01:
								interfaceMessage=new InterfaceMessage("PowerChekScreenCal",msg.Data[2]==0x01);
								break;
							case 0x02:
								interfaceMessage=new InterfaceMessage("PowerChekScreenCalComplete",msg.Data[2]==0x01);
								break;
						}
						break;
					// SetReference
					case 0x43:
						interfaceMessage=new InterfaceMessage("SetReference");
						break;
					// SendCalCommand
					case 0x51:
					case 0x52:
					case 0x53:
					case 0x54:
					case 0x55:
					case 0x56:
					case 0x57:
					case 0x58:
					case 0x5d:
					case 0x5e:
					case 0x5f:
						// These replies are not decoded. The raw packet is attached as
						// HIDResponse, on a resistor-info object for these codes and a
						// wavelength-info object for 0x5A-0x5C, both under SendCalCommand.
						ResistorCalibrationInfo rci=new ResistorCalibrationInfo(0,0);
						rci.HIDResponse=msg.Data;
						interfaceMessage=new InterfaceMessage("SendCalCommand",rci);
						break;
					case 0x5a:
					case 0x5b:
					case 0x5c: 
						WavelengthCalibrationInfo wci=new WavelengthCalibrationInfo(0,0);
						wci.HIDResponse=msg.Data;
						interfaceMessage=new InterfaceMessage("SendCalCommand",wci);
						break;
					// CalibrationValues
					case 0x90:
						CalibrationValues cv=new CalibrationValues();
						// Values are read in 6-byte groups starting at byte 1, each three bytes
						// forming whole, hundredths and ten-thousandths parts. For example, bytes
						// 4, 25, 50 give 4 + 0.25 + 0.005 = 4.255. The loop stops when a full
						// group no longer fits.
						for(int i=1;i+5<msg.Data.Length;i+=6)
						{
							double value = msg.Data[i]+(msg.Data[i+1]/100.0)+(msg.Data[i+2]/10000.0);
							double wavelength = msg.Data[i+3]+(msg.Data[i+4]/100.0)+(msg.Data[i+5]/10000.0);
							// Pairs go to ResistorValues until it holds eight entries, which is
							// four groups if it starts empty, and then to WavelengthValues. A
							// 64-byte buffer holds ten groups, which would leave six pairs for
							// WavelengthValues.
							if(cv.ResistorValues.Count<8)
							{
								cv.ResistorValues.Add(value);
								cv.ResistorValues.Add(wavelength);
							}
							else
							{
								cv.WavelengthValues.Add(value);
								cv.WavelengthValues.Add(wavelength);
							}
						}
						interfaceMessage=new InterfaceMessage("CalibrationValues",cv);
						break;
					// DevicePowerLevel
					case 0x73:
						// Unlike most replies, the level is read from byte 1.
						interfaceMessage=new InterfaceMessage("DevicePowerLevel",System.Convert.ToInt32(msg.Data[1]));
						break;
					// Echo
					case 0xAC:
						byte[] echoData=new byte[7];
						// The echoed bytes are read from bytes 2-8, one position later than the
						// outgoing packet placed them.
						Array.Copy(msg.Data,2,echoData,0,7);
						interfaceMessage=new InterfaceMessage("Echo",echoData);
						break;
					// FrozenReadings
					case 0xc0:
					case 0xc2:
							// Bit 0x08 of flag byte 14 marks a frozen reading. Without it, the
							// message still goes out, with null data.
							if (((int)msg.Data [14] & 0x08) > 0) {
								interfaceMessage = new InterfaceMessage ("FrozenReadings", new ParsedReadingValues (msg));
							} else {
								interfaceMessage = new InterfaceMessage ("FrozenReadings", null);
							}
						break;
					// FreezeReadings (ValueStored)
					case 0xc3:
						// Byte 15 selects stored (1, carrying the parsed value) or deleted (2);
						// any other value gives no message.
						if (msg.Data [15] == 1) {
							interfaceMessage = new InterfaceMessage ("ValueStored", new ParsedStoredValue (msg));
						} else if (msg.Data [15] == 2) {
							interfaceMessage = new InterfaceMessage ("ValueDeleted");
						}
						break;
					// SelectedTipIndex
					case 0x28:
						// 0x28 replies carry the selected index, while 0x27 acknowledges a set and
						// is true when byte 2 is nonzero.
						interfaceMessage=new InterfaceMessage("SelectedTipIndex",System.Convert.ToInt32(msg.Data[2]));
						break;
					case 0x27:
						interfaceMessage=new InterfaceMessage("SelectedTipIndex",msg.Data[2]>0);
						break;
				}
			}
			catch
			{
			}
			return interfaceMessage;
		}

		/// <summary>
		/// Stored entries share the reading layout. In reference mode the reported reading becomes
		/// reading minus reference, for example -10.5 - (-3.0) = -7.5; otherwise the raw reading is
		/// kept.
		/// </summary>
		private class ParsedStoredValue : ParsedReadingValues, IReadingValues
		{
			public ParsedStoredValue(DeviceMessage message) : base(message)
			{
				// calculate stored value
				if(IsRefMode)
					Reading=BitConverter.ToSingle(message.Data,2)-System.Convert.ToDouble(BitConverter.ToSingle(message.Data,6));
			}
		}
		/// <summary>
		/// Parses a reading packet: float reading at bytes 2-5, float reference at bytes 6-9 kept
		/// in AuxInfo as Reference, Int16 wavelength at 10-11 and Int16 frequency at 12-13. Flag
		/// byte 14 holds bit 0x01 for reference mode, 0x02 for auto wavelength and 0x04 for watts
		/// mode, so flags 0x05 mean reference and watts mode without auto wavelength.
		/// </summary>
		private class ParsedReadingValues : IReadingValues
		{
			public ParsedReadingValues(DeviceMessage msg){
			Reading=BitConverter.ToSingle(msg.Data,2);
			Wavelength=BitConverter.ToInt16(msg.Data,10);
			Frequency=BitConverter.ToInt16(msg.Data,12);
			IsRefMode=((int)msg.Data[14]&0x01)>0;
			IsAutoWavelength=((int)msg.Data[14]&0x02)>0;
			IsWattsMode = ((int)msg.Data[14] & 0x04) > 0;
			// ReadingType is always Unknown for these packets.
			ReadingType=ReadingValueType.Unknown;
			AuxInfo = new PropertyBag();
			AuxInfo.Set("Reference", BitConverter.ToSingle(msg.Data, 6));
			}

			public int Frequency { get; private set; }
			public bool IsAutoWavelength { get; private set; }
			public bool IsRefMode { get; private set; }
			public bool IsWattsMode { get; private set; }
			/// <summary>
			/// IsThresholdExceeded, ResistorValue and Temperature are never assigned here, so they
			/// keep their default false or zero.
			/// </summary>
			public bool IsThresholdExceeded { get; private set; }
			/// <summary>
			/// The protected setter lets ParsedStoredValue replace the reading after the base
			/// constructor has run.
			/// </summary>
			public double Reading { get; protected set; }
			public ReadingValueType ReadingType { get; private set; }
			public double ResistorValue { get; private set; }
			public double Temperature { get; private set; }
			public int Wavelength { get; private set; }
			public IPropertyBag AuxInfo { get; private set; }
		}
	}
}
