using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A value object defining the VID, PID and optionally the interface ID. An
	/// <see cref="HardwareID"/> can be constructed from a Plug-and-Play Hardware ID string. 
	/// 
	/// Example of a Plug-and-Play Hardware ID string:
	/// 
	///    VID_0A12&PID_0002&MI_00\7&13E50132&0&0001
	/// </summary>
	public struct HardwareID
	{
		/// <summary>
		/// A regular expression that matches the VID, PID and interface ID (if any) 
		/// of a Device Hardware ID string.
		/// </summary>
		private static Regex VID_PID_Regex = new Regex(@"VID_[A-Z0-9]{4}&PID_[A-Z0-9]{4}(&.+\\){0,1}", 
													   RegexOptions.IgnoreCase);

		/// <summary>
		/// The not-specified value, specifies an undefined (invalid) Plug-and-Play
		/// Hardware ID.
		/// </summary>
		public static readonly HardwareID None = new HardwareID();

		/// <summary>
		/// Specifies the product's vendor ID.
		/// </summary>
		public int VID;

		/// <summary>
		/// Specifies the product's product ID.
		/// </summary>
		public int PID;
		
		/// <summary>
		/// Specifies the device function ID; interfaceID == null 
		/// specifies all devices with the specified vendor and
		/// product IDs.
		/// </summary>
		public string InterfaceID;
			
		public HardwareID(int vid, int pid)
			: this(vid, pid, null)
		{
		}

		public HardwareID(int vid, int pid, string interfaceID)
		{
			VID = vid;
			PID = pid;
			InterfaceID = interfaceID;
		}

		public override bool Equals(object obj)
		{
			return (obj is HardwareID)
				&& ((HardwareID)obj).VID == VID
				&& ((HardwareID)obj).PID == PID;
		}
		
		public static bool operator ==(HardwareID d1, HardwareID d2)
		{
			return d1.VID == d2.VID
				&& d1.PID == d2.PID;
		}
		
		public static bool operator !=(HardwareID d1, HardwareID d2)
		{
			return d1.VID != d2.VID
				|| d1.PID != d2.PID;
		}
		
		public override int GetHashCode()
		{
			return (VID << 16) | PID;
		}

		/// <summary>
		/// Returns a string representation of the current <see cref="HardwareID"/>. 
		/// </summary>
		/// <returns>Returns a string representation of the current object.</returns>
		public override string ToString()
		{
			if (string.IsNullOrEmpty(InterfaceID))
			{
				return string.Format(CultureInfo.InvariantCulture, "VID_{0:X4}&PID_{1:X4}", VID, PID);			    
			}

			return string.Format(CultureInfo.InvariantCulture, "VID_{0:X4}&PID_{1:X4}&{2}", VID, PID, InterfaceID);
		}

		/// <summary>
		/// Converts a string representation of a Plug-n-Play hardware ID to a 
		/// <see cref="HardwareID"/> object.
		/// </summary>
		/// <param name="s">
		/// A Plug-n-Play hardware ID string. The string may contain other hardware information
		/// but what must be in the string is:
		/// 
		///    VID_0A12&PID_0002&MI_00
		/// 
		/// The '&MI_00' is an optional interface ID that is parsed into 
		/// HardwareID.InterfaceID if required (but not used as a comparison requirement for 
		/// <see cref="Equals(object)"/>, explicit comparison to InterfaceID is required).
		/// 
		/// Example string:
		/// 
		///    VID_0A12&PID_0002&MI_00\7&13E50132&0&0001
		/// </param>
		public static bool TryParse(string s, out HardwareID id)
		{
			id = new HardwareID();
			
			if (!VID_PID_Regex.IsMatch(s))
			{
				return false;
			}
			
			var match = VID_PID_Regex.Match(s);
			if (!TryParseHardwareID(match.Value, out id))
			{
				return false;
			}

			return true;
		}

		private static bool TryParseHardwareID(string s, out HardwareID deviceID)
		{
			deviceID = new HardwareID();
			string interfaceID = null;
			
			if (s.Length < "VID_00E1&PID_13F7".Length)
			{
				return false;
			}
			
			// Parse VID
			int vid;			
			if (!int.TryParse(s.Substring(4, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vid))
			{
				return false;
			}

			// Parse PID
			int pid;
			if (!int.TryParse(s.Substring(13,4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out pid))
			{
				return false;
			}
			
			// Parse InteraceID if any
			if (s.Length > "VID_00E1&PID_13F7&".Length)
			{
				interfaceID = s.Substring(18).Trim('\\');
			}
			
			deviceID.VID = vid;
			deviceID.PID = pid;
			deviceID.InterfaceID = interfaceID;
			
			return true;			
		}
	}
}
