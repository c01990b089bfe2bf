/*
 * Identifies fiber inspection devices from their model strings, reads a connected device's model,
 * serial number and firmware version over a binary message stream, and formats connection-type
 * flags as a short label. PopulateDeviceInfo opens the stream and wraps it in a device object. It
 * then asks for the model, the serial number and the version in turn, and writes each result back
 * onto the stream. The first word of the model reply goes through GetDeviceType to set the
 * stream's DeviceType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;


namespace EVTARA.FIT.SmartClassFiber
{
	public static class SCFUtils
	{
		/// <summary>
		/// Matching is an exact, case-sensitive string switch on the first space-separated word, so
		/// "P5000i 0 0 60 1280" gives Dolphin, while "p5000i" or any unlisted word gives Unknown.
		/// </summary>
		public static SCFDeviceType GetDeviceType(String model)
		{
			//look at only the first word in model
			model = model.Split(' ').First().Trim();
			switch(model)
			{
				case "P5000i":
				case "P5000i-V":
					return SCFDeviceType.Dolphin;

				case "bufeo":
				case "bufeo-V":
				case "bufeo-Navy":
					return SCFDeviceType.Bufeo;

				case "delphin":
				case "delphin-V":
					return SCFDeviceType.Boto;

				case "chum":
					return SCFDeviceType.Chum;

				case "HD4i":
					return SCFDeviceType.HD4i;

				case "HD4iP":
					return SCFDeviceType.HD4iP;

				case "OLP-82":
					return SCFDeviceType.OLP_82;

				case "OLP-82P":
					return SCFDeviceType.OLP_82P;

				case "FVA-2400i":
				case "FVAi-2400":
					return SCFDeviceType.FVAi_2400;

				case "FVD-2400i":
				case "FVDi-2400":
					return SCFDeviceType.FVDi_2400;

				case "FVAi-2200":
					return SCFDeviceType.FVAi_2200;

				case "FVDi-2200":
					return SCFDeviceType.FVDi_2200;

				case "FVAi-2080":
					return SCFDeviceType.FVAi_2080;

				case "FVDi-2080":
					return SCFDeviceType.FVDi_2080;

				case "TANTOR":
				case "FiberChek":
					return SCFDeviceType.FiberChek;

                case "FVAi-2400L":
                case "FVAi-2400-L":
                    return SCFDeviceType.FVAi_2400_L;

                case "FVDi-2400L":
                case "FVDi-2400-L":
                    return SCFDeviceType.FVDi_2400_L;

				case "Pacu":
					return SCFDeviceType.Pacu;

				case "Sidewinder":
					return SCFDeviceType.Sidewinder;

				default:
					return SCFDeviceType.Unknown;
			}
		}

		//Blocking call to fetch device serial number, firmware version and model information
		public static void PopulateDeviceInfo(SCFBinaryMsgStream msgStream)
		{
			msgStream.Open();

			SCFGenericDevice2 device = new SCFGenericDevice2(msgStream);

			device.Send("TIM");
			device.Send("TIM"); //Synchronize time

			//Examples of model strings:
			//"FVA-2400i 0 0 0 0 0 0 60 1280 1024 0 0"
			//"P5000i 0 0 0 0 0 0 60 1280 1024 0 0"
			SCFCmdResponse response = device.SendAndReceive("MOD", 500);
            // If the first reply (timeout 500) times out or is blank, the query is retried once
            // with 1500. A second failure flags the stream as not responding, detaches and
            // returns, so the fields that would have been read later are left unchanged.
            if (response.TimedOut || MiscUtils.IsNullOrWhiteSpace(response.Response))
            {
                response = device.SendAndReceive("MOD", 1500);
                if (response.TimedOut || MiscUtils.IsNullOrWhiteSpace(response.Response))
                {
                    msgStream.IsNotResponding = true;
                    device.Detach(false);
                    return;
                }
            }
			// For the reply "FVA-2400i 0 0 0 0 0 0 60 1280 1024 0 0", the stored Model is
			// "FVA-2400i", which maps to FVAi_2400.
			String model = response.Response.Split(' ').First().Trim();
			msgStream.Model = model;
			msgStream.DeviceType = GetDeviceType(model);

			response = device.SendAndReceive("SNO", 500);
            if (response.TimedOut || MiscUtils.IsNullOrWhiteSpace(response.Response))
            {
                response = device.SendAndReceive("SNO", 1500);
                if (response.TimedOut || MiscUtils.IsNullOrWhiteSpace(response.Response))
                {
                    msgStream.IsNotResponding = true;
                    device.Detach(false);
                    return;
                }
            }

			// The serial number is stored as the whole reply, without splitting or trimming.
			msgStream.SerialNumber = response.Response;

			response = device.SendAndReceive("VER", 500);
            if (response.TimedOut || MiscUtils.IsNullOrWhiteSpace(response.Response))
            {
                response = device.SendAndReceive("VER", 1500);
                if (response.TimedOut || MiscUtils.IsNullOrWhiteSpace(response.Response))
                {
                    msgStream.IsNotResponding = true;
                    device.Detach(false);
                    return;
                }
            }

			// Every "!" is stripped from the reply before it is parsed as a version.
			msgStream.FirmwareVersion = MiscUtils.TryParseVersion(response.Response.Replace("!", ""));

			// The device is detached on success too, with the same false argument used on the
			// failure paths.
			device.Detach(false);
		}

        /// <summary>
        /// Either Wi-Fi flag adds "Wifi" only once. For example, Usb plus Bluetooth gives
        /// "USB|BTh", and a value with none of the four checked flags gives "None".
        /// </summary>
        public static string FormatConnectionType(Communication.ConnectionType cxnType)
        {
            List<String> cxnTypeIDs = new List<string>();
            if (cxnType.HasFlag(Communication.ConnectionType.Usb))
                cxnTypeIDs.Add("USB");

            if (cxnType.HasFlag(Communication.ConnectionType.WifiSocket) || cxnType.HasFlag(Communication.ConnectionType.WifiMsgProc))
                cxnTypeIDs.Add("Wifi");

            if (cxnType.HasFlag(Communication.ConnectionType.Bluetooth))
                cxnTypeIDs.Add("BTh");

            if (cxnTypeIDs.Count == 0)
                return "None";

            return string.Join("|", cxnTypeIDs);
        }
	}
}
