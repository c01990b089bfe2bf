/*
 * Loads files embedded as manifest resources in this assembly and returns them as byte arrays,
 * caching each one in a static field on first request. Firmware hex resources are read as ASCII
 * text, and a Version is parsed from fixed-position hex digits found after a marker record, giving
 * a FirmwareData pair of bytes and version. Parameter, configuration and boot files are chosen by
 * OrcaDeviceType through OrcaHandsetDevHost checks, and types that match no check fall back to the
 * OLP_82 set. Language packs are found by scanning resource names: the list of available cultures
 * is cached for one device type at a time, and GetOrcaLanguagePack rebuilds that list when the
 * type differs before it loads fonts, compressed bitmaps and strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.IO.Compression;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Every member is static, so each cache below is shared by all callers for the life of the
    /// process.
    /// </summary>
    public static class FirmwareResources
    {
        #region Constants

        /// <summary>
        /// ParseFirmwareVersion searches for this marker text and only looks for the version lines
        /// after it. Sturgeon, Tantor, Pacu and Sidewinder pass this marker explicitly.
        /// </summary>
        private const string FVI_HEX_CODE_SECTION = "020000042000DA";
        /// <summary>
        /// Default marker, used by the one-argument ParseFirmwareVersion and so by every firmware
        /// property that does not pass FVI_HEX_CODE_SECTION.
        /// </summary>
        private const string OLP82_P5000i_HEX_CODE_SECTION = "0200000470008A";

        /// <summary>
        /// Prefix of the text line that holds major, minor and build. The 17 characters of this
        /// prefix are skipped, and the next 24 hex characters are read as three 8-character fields.
        /// </summary>
        private const string HEX_VERSION_LINE1 = ":100000004A445355";
        /// <summary>
        /// Prefix of the line that holds the revision. It is 9 characters long, and the 8 hex
        /// characters after it are the revision field.
        /// </summary>
        private const string HEX_VERSION_LINE2 = ":10001000";

        /// <summary>
        /// These constants are full manifest resource names. GetManifestResourceStream only finds a
        /// resource when the string matches the embedded name exactly, so renaming or moving an
        /// embedded file means changing the constant.
        /// </summary>
        public const string BotoFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.Boto.hex";
        public const string BotoVZFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.BotoVZ.hex";
        public const string DolphinFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.Dolphin.hex";
        public const string DolphinVZFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.DolphinVZ.hex";
        public const string Dolphin141FWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.Dolphin141.hex";
        public const string BufeoFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.Bufeo.hex";
        public const string BufeoVZFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.BufeoVZ.hex";
        public const string ChumFWPath = "EVTARA.FIT.SmartClassFiber.p5000i_Firmware.Chum.hex";

        public const string OrcaFWPath = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Orca.hex";
        public const string OrcaVZFWPath = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.OrcaVZ.hex";
        public const string TinyHexPath = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Tiny.hex";
        public const string OrcaBootBinPath = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.boot.bin";
        public const string OrcaEVTARAParams = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Config.EVTARA.TXT";
        public const string OrcaATTParams = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Config.ATT.TXT";
        public const string OrcaATTConfig = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Config_ATT.txt";
        public const string OrcaEVTARAConfig = "EVTARA.FIT.SmartClassFiber.OLP_82_Firmware.Config_EVTARA.txt";

        public const string SturgeonFWPath = "EVTARA.FIT.SmartClassFiber.FVi.Sturgeon.hex";
        public const string SturgeonEVTARAParams = "EVTARA.FIT.SmartClassFiber.FVi.Config.EVTARA.TXT";
        public const string SturgeonATTParams = "EVTARA.FIT.SmartClassFiber.FVi.Config.ATT.TXT";
        public const string SturgeonATTConfig = "EVTARA.FIT.SmartClassFiber.FVi.Config_ATT.txt";
        public const string SturgeonEVTARAConfig = "EVTARA.FIT.SmartClassFiber.FVi.Config_EVTARA.txt";
        public const string SturgeonBootBinPath = "EVTARA.FIT.SmartClassFiber.FVi.boot.bin";

        public const string TantorFWPath = "EVTARA.FIT.SmartClassFiber.FiberChek.FiberChek.hex";
        public const string TantorEVTARAParams = "EVTARA.FIT.SmartClassFiber.FiberChek.Config.EVTARA.TXT";
        public const string TantorATTParams = "EVTARA.FIT.SmartClassFiber.FiberChek.Config.ATT.TXT";
        public const string TantorEVTARAConfig = "EVTARA.FIT.SmartClassFiber.FiberChek.Config_EVTARA.txt";
        public const string TantorATTConfig = "EVTARA.FIT.SmartClassFiber.FiberChek.Config_ATT.txt";

        public const string PacuFWPath = "EVTARA.FIT.SmartClassFiber.FBPP_WiFi.Pacu.hex";

        public const string SidewinderFWPath = "EVTARA.FIT.SmartClassFiber.Sidewinder.Sidewinder.hex";
        public const string SidewinderEVTARAParams = "EVTARA.FIT.SmartClassFiber.Sidewinder.Config.EVTARA.TXT";
        public const string SidewinderATTParams = "EVTARA.FIT.SmartClassFiber.Sidewinder.Config.ATT.TXT";
        public const string SidewinderEVTARAConfig = "EVTARA.FIT.SmartClassFiber.Sidewinder.Config_EVTARA.txt";
        public const string SidewinderATTConfig = "EVTARA.FIT.SmartClassFiber.Sidewinder.Config_ATT.txt";
        #endregion

        #region Private Members

        /// <summary>
        /// Assembly whose manifest resources every path in this class refers to. It is set once in
        /// the static constructor, before any member can run.
        /// </summary>
        private static Assembly _MyAssembly;

        /// <summary>
        /// Lazily filled by the matching property. Once set, the value is never reloaded, even when
        /// it wraps null data from a missing resource.
        /// </summary>
        private static FirmwareData _BotoFWData;
        private static FirmwareData _BotoVZFWData;
        private static FirmwareData _DolphinFWData;
        private static FirmwareData _Dolphin141FWData;
        private static FirmwareData _DolphinVZFWData;
        private static FirmwareData _BufeoFWData;
        private static FirmwareData _BufeoVZFWData;
        private static FirmwareData _ChumFWData;

        private static FirmwareData _OrcaFWData;
        private static FirmwareData _OrcaVZFWData;
        private static FirmwareData _SturgeonFWData;
        private static FirmwareData _TantorFWData;
        private static FirmwareData _PacuFWData;
        private static FirmwareData _SidewinderFWData;

        /// <summary>
        /// Raw resource caches. They stay null while their resource is missing, so a later call
        /// tries to load it again.
        /// </summary>
        private static byte[] _TinyHexData;
        private static byte[] _OrcaBootBinData;
        private static byte[] _OrcaATTParams;
        private static byte[] _OrcaEVTARAParams;
        private static byte[] _OrcaATTConfig;
        private static byte[] _OrcaEVTARAConfig;

        private static byte[] _SturgeonATTParams;
        private static byte[] _SturgeonEVTARAParams;
        private static byte[] _SturgeonATTConfig;
        private static byte[] _SturgeonEVTARAConfig;
        private static byte[] _SturgeonBootBinData;

        private static byte[] _TantorATTParams;
        private static byte[] _TantorEVTARAParams;
        private static byte[] _TantorATTConfig;
        private static byte[] _TantorEVTARAConfig;

        private static byte[] _SidewinderATTParams;
        private static byte[] _SidewinderEVTARAParams;
        private static byte[] _SidewinderATTConfig;
        private static byte[] _SidewinderEVTARAConfig;

        /// <summary>
        /// Cultures found for the device type in _OrcaLanguagesDeviceType. The two fields are
        /// always written together and act as a single-entry cache keyed by device type.
        /// </summary>
        private static List<CultureInfo> _OrcaLanuages;
        /// <summary>
        /// Nullable so that the first comparison against any device type is unequal, which forces
        /// the first build of the list.
        /// </summary>
        private static OrcaDeviceType? _OrcaLanguagesDeviceType;
        #endregion

        #region Constructor

        static FirmwareResources()
        {
            _MyAssembly = typeof(FirmwareResources).Assembly;
        }
        #endregion

        #region Firmware Resource

        public static byte[] GetResourceData(string resourcePath)
        {
            return GetResourceData(resourcePath, false);
        }

        /// <summary>
        /// Returns null when no resource has that name, without throwing. With isCompressed set,
        /// the stream is inflated with DeflateStream; otherwise the stream length is used to size
        /// the buffer and the bytes are read in a single Read call.
        /// </summary>
        public static byte[] GetResourceData(string resourcePath, bool isCompressed)
        {
            byte[] data = null;

            using (Stream resStream = _MyAssembly.GetManifestResourceStream(resourcePath))
            {
                if (resStream != null)
                {
                    if (isCompressed)
                    {
                        data = DecompressStream(resStream);
                    }
                    else
                    {
                        data = new byte[resStream.Length];
                        resStream.Read(data, 0, data.Length);
                        resStream.Close();
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Inflates the whole stream into memory and then copies it out into an exactly sized
        /// array. The Seek back to 0 is needed because CopyTo leaves the memory stream positioned
        /// at its end, so a Read without it would return nothing.
        /// </summary>
        private static byte[] DecompressStream(Stream stream)
        {
            using (MemoryStream decompressedStream = new MemoryStream())
            {
                using (DeflateStream decompressionStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    decompressionStream.CopyTo(decompressedStream);
                    byte[] data = new byte[decompressedStream.Length];

                    decompressedStream.Seek(0, SeekOrigin.Begin);
                    decompressedStream.Read(data, 0, data.Length);
                    return data;
                }
            }
        }



        public static Version ParseFirmwareVersion(byte[] firmwareData)
        {
            return ParseFirmwareVersion(firmwareData, OLP82_P5000i_HEX_CODE_SECTION);
        }
        /// <summary>
        /// Works on the ASCII text of the hex file, not on decoded bytes. It finds hexCodeSection
        /// and then, searching from there, the first HEX_VERSION_LINE1 and the first
        /// HEX_VERSION_LINE2. A null array yields 0.0.0.0. If any of the three strings is absent,
        /// IndexOf returns -1 and Substring throws ArgumentOutOfRangeException, so every hex
        /// resource parsed here must contain both its marker and the two version lines after it.
        /// </summary>
        public static Version ParseFirmwareVersion(byte[] firmwareData, string hexCodeSection)
        {
            if (firmwareData == null)
            {
                return new Version(0, 0, 0, 0);
            }

            string hexAsString = Encoding.ASCII.GetString(firmwareData, 0, firmwareData.Length);
            // Cutting the text at the marker keeps the later searches from matching identical line
            // prefixes that appear earlier in the file.
            string versionHexSection = hexAsString.Substring(hexAsString.IndexOf(hexCodeSection));
            string line1 = versionHexSection.Substring(versionHexSection.IndexOf(HEX_VERSION_LINE1));
            string line2 = versionHexSection.Substring(versionHexSection.IndexOf(HEX_VERSION_LINE2));

            // Each field is 8 hex characters, so major is read from offsets 17 to 24 of line1,
            // minor from 25 to 32 and build from 33 to 40. A line that is too short makes
            // Substring throw.
            int major = HexStringToInt(line1.Substring(HEX_VERSION_LINE1.Length, 8));
            int minor = HexStringToInt(line1.Substring(HEX_VERSION_LINE1.Length + 8, 8));
            int build = HexStringToInt(line1.Substring(HEX_VERSION_LINE1.Length + 16, 8));
            int revision = HexStringToInt(line2.Substring(HEX_VERSION_LINE2.Length, 8));

            // Version rejects negative components with ArgumentOutOfRangeException, so a field
            // whose top byte is 0x80 or above, and which therefore converts to a negative int,
            // fails here.
            return new Version(major, minor, build, revision);
        }

        /// <summary>
        /// Turns 8 hex characters into four bytes in text order and reinterprets them with
        /// BitConverter, which uses the machine byte order. On a little-endian machine "01000000"
        /// gives the bytes {1,0,0,0} and the value 1, and "0A000000" gives 10. Any other length
        /// returns 0. Characters that are not hex make byte.Parse throw FormatException.
        /// </summary>
        private static int HexStringToInt(string hexString)
        {
            int result = 0;

            if (hexString.Length == 8)
            {
                int count = 0;
                byte[] array = new byte[4];
                for (int i = 0; i < hexString.Length; i = i + 2)
                {
                    array[count++] = byte.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                }
                result = BitConverter.ToInt32(array, 0);
            }

            return result;
        }
        #endregion
        #region Firmware Data

        public static FirmwareData Dolphin
        {
            get
            {
                if (_DolphinFWData == null)
                {
                    byte[] rs = GetResourceData(DolphinFWPath);
                    Version ver = ParseFirmwareVersion(rs);
                    _DolphinFWData = new FirmwareData(rs, ver);
                }
                return _DolphinFWData;
            }
        }
        public static FirmwareData Dolphin141
        {
            get
            {
                if (_Dolphin141FWData == null)
                {
                    byte[] rs = GetResourceData(Dolphin141FWPath);
                    Version ver = ParseFirmwareVersion(rs);
                    _Dolphin141FWData = new FirmwareData(rs, ver);
                }
                return _Dolphin141FWData;
            }
        }
        public static FirmwareData DolphinVZ
        {
            get
            {
                if (_DolphinVZFWData == null)
                {
                    byte[] rs = GetResourceData(DolphinVZFWPath);
                    Version ver = ParseFirmwareVersion(rs);
                    _DolphinVZFWData = new FirmwareData(rs, ver);
                }
                return _DolphinVZFWData;
            }
        }

        public static FirmwareData Boto
        {
            get
            {
                if (_BotoFWData == null)
                {
                    byte[] rs = GetResourceData(BotoFWPath);
                    Version ver = ParseFirmwareVersion(rs);
                    _BotoFWData = new FirmwareData(rs, ver);
                }
                return _BotoFWData;
            }
        }

        public static FirmwareData BotoVZ
        {
            get
            {
                if (_BotoVZFWData == null)
                {
                    byte[] rs = GetResourceData(BotoVZFWPath);
                    Version ver = ParseFirmwareVersion(rs);
                    _BotoVZFWData = new FirmwareData(rs, ver);
                }
                return _BotoVZFWData;
            }
        }

        public static FirmwareData Bufeo
        {
            get
            {
                if (_BufeoFWData == null)
                {
                    byte[] rs = GetResourceData(BufeoFWPath);
                    Version ver = ParseFirmwareVersion(rs);
                    _BufeoFWData = new FirmwareData(rs, ver);
                }
                return _BufeoFWData;
            }
        }

        public static FirmwareData BufeoVZ
        {
            get
            {
                if (_BufeoVZFWData == null)
                {
                    byte[] rs = GetResourceData(BufeoVZFWPath);
                    Version ver = ParseFirmwareVersion(rs);
                    _BufeoVZFWData = new FirmwareData(rs, ver);
                }
                return _BufeoVZFWData;
            }
        }

        public static FirmwareData Chum
        {
            get
            {
                if (_ChumFWData == null)
                {
                    byte[] rs = GetResourceData(ChumFWPath);
                    Version ver = ParseFirmwareVersion(rs);
                    _ChumFWData = new FirmwareData(rs, ver);
                }
                return _ChumFWData;
            }
        }

        public static FirmwareData Orca
        {
            get
            {
                if (_OrcaFWData == null)
                {
                    byte[] rs = GetResourceData(OrcaFWPath);
                    Version ver = ParseFirmwareVersion(rs);
                    _OrcaFWData = new FirmwareData(rs, ver);
                }
                return _OrcaFWData;
            }
        }

        public static FirmwareData OrcaVZ
        {
            get
            {
                if (_OrcaVZFWData == null)
                {
                    byte[] rs = GetResourceData(OrcaVZFWPath);
                    Version ver = ParseFirmwareVersion(rs);
                    _OrcaVZFWData = new FirmwareData(rs, ver);
                }
                return _OrcaVZFWData;
            }
        }

        public static FirmwareData Sturgeon
        {
            get
            {
                if (_SturgeonFWData == null)
                {
                    byte[] rs = GetResourceData(SturgeonFWPath);
                    // Sturgeon firmware is located with the FVI marker rather than the default
                    // marker. Passing the wrong marker moves the search, or makes it throw when
                    // the marker is absent.
                    Version ver = ParseFirmwareVersion(rs, FVI_HEX_CODE_SECTION);
                    _SturgeonFWData = new FirmwareData(rs, ver);
                }
                return _SturgeonFWData;
            }
        }

        public static FirmwareData Tantor
        {
            get
            {
                if (_TantorFWData == null)
                {
                    byte[] rs = GetResourceData(TantorFWPath);
                    // Tantor also uses the FVI marker.
                    Version ver = ParseFirmwareVersion(rs, FVI_HEX_CODE_SECTION);
                    _TantorFWData = new FirmwareData(rs, ver);
                }
                return _TantorFWData;
            }
        }

        public static FirmwareData Pacu
        {
            get
            {
                if (_PacuFWData == null)
                {
                    byte[] rs = GetResourceData(PacuFWPath);
                    // Pacu also uses the FVI marker.
                    Version ver = ParseFirmwareVersion(rs, FVI_HEX_CODE_SECTION);
                    _PacuFWData = new FirmwareData(rs, ver);
                }
                return _PacuFWData;
            }
        }

        public static FirmwareData Sidewinder
        {
            get
            {
                if (_SidewinderFWData == null)
                {
                    byte[] rs = GetResourceData(SidewinderFWPath);
                    // Sidewinder also uses the FVI marker.
                    Version ver = ParseFirmwareVersion(rs, FVI_HEX_CODE_SECTION);
                    _SidewinderFWData = new FirmwareData(rs, ver);
                }
                return _SidewinderFWData;
            }
        }
        #endregion
        #region Orca Data

        /// <summary>
        /// Returned without version parsing. The same cached array instance is handed to every
        /// caller.
        /// </summary>
        public static byte[] TinyHexData
        {
            get
            {
                if (_TinyHexData == null)
                {
                    _TinyHexData = GetResourceData(TinyHexPath);
                }
                return _TinyHexData;
            }
        }

        /// <summary>
        /// Checks IsOrca before IsSturgeon, so a type that passes both gets the Orca boot image.
        /// Types that pass neither check get null.
        /// </summary>
        public static byte[] GetBootBinData(OrcaDeviceType deviceType) 
        {
            if (OrcaHandsetDevHost.IsOrca(deviceType))
            {
                if (_OrcaBootBinData == null)
                {
                    _OrcaBootBinData = GetResourceData(OrcaBootBinPath);
                }
                return _OrcaBootBinData;
            }
            else if (OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                if (_SturgeonBootBinData == null)
                {
                    _SturgeonBootBinData = GetResourceData(SturgeonBootBinPath);
                }
                return _SturgeonBootBinData;
            }
            return null;
        }

        /// <summary>
        /// The branches are tried in order: Sturgeon, then Tantor, then an exact Sidewinder match.
        /// Any other device type, including unknown ones, receives the OLP_82 ATT parameters. The
        /// three Get...File methods that follow use the same order and fallback.
        /// </summary>
        public static byte[] GetOrcaATTParamsFile(OrcaDeviceType deviceType)
        {
            if (OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                if (_SturgeonATTParams == null)
                {
                    _SturgeonATTParams = GetResourceData(SturgeonATTParams);
                }
                return _SturgeonATTParams;
            }
            else if (OrcaHandsetDevHost.IsTantor(deviceType))
            {
                if (_TantorATTParams == null)
                {
                    _TantorATTParams = GetResourceData(TantorATTParams);
                }
                return _TantorATTParams;
            }
            else if (deviceType == OrcaDeviceType.Sidewinder)
            {
                if(_SidewinderATTParams == null)
                {
                    _SidewinderATTParams = GetResourceData(SidewinderATTParams);
                }
                return _SidewinderATTParams;
            }
            if (_OrcaATTParams == null)
            {
                _OrcaATTParams = GetResourceData(OrcaATTParams);
            }
            return _OrcaATTParams;
        }
        /// <summary>
        /// Same selection order as GetOrcaATTParamsFile, but it returns the EVTARA parameter
        /// resources.
        /// </summary>
        public static byte[] GetOrcaEVTARAParamsFile(OrcaDeviceType deviceType)
        {
            if (OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                if (_SturgeonEVTARAParams == null)
                {
                    _SturgeonEVTARAParams = GetResourceData(SturgeonEVTARAParams);
                }
                return _SturgeonEVTARAParams;
            }
            else if (OrcaHandsetDevHost.IsTantor(deviceType))
            {
                if (_TantorEVTARAParams == null)
                {
                    _TantorEVTARAParams = GetResourceData(TantorEVTARAParams);
                }
                return _TantorEVTARAParams;
            }
            else if (deviceType == OrcaDeviceType.Sidewinder)
            {
                if (_SidewinderEVTARAParams == null)
                {
                    _SidewinderEVTARAParams = GetResourceData(SidewinderEVTARAParams);
                }
                return _SidewinderEVTARAParams;
            }
            if (_OrcaEVTARAParams == null)
            {
                _OrcaEVTARAParams = GetResourceData(OrcaEVTARAParams);
            }
            return _OrcaEVTARAParams;
        }

        /// <summary>
        /// Same selection order, applied to the Config_ATT resources rather than the parameter
        /// files under the Config folder.
        /// </summary>
        public static byte[] GetOrcaATTConfigFile(OrcaDeviceType deviceType) 
        {
            if (OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                if (_SturgeonATTConfig == null)
                {
                    _SturgeonATTConfig = GetResourceData(SturgeonATTConfig);
                }
                return _SturgeonATTConfig;
            }
            else if (OrcaHandsetDevHost.IsTantor(deviceType))
            {
                if (_TantorATTConfig == null)
                {
                    _TantorATTConfig = GetResourceData(TantorATTConfig);
                }
                return _TantorATTConfig;
            }
            else if (deviceType == OrcaDeviceType.Sidewinder)
            {
                if(_SidewinderATTConfig == null)
                {
                    _SidewinderATTConfig = GetResourceData(SidewinderATTConfig);
                }
                return _SidewinderATTConfig;
            }
            if (_OrcaATTConfig == null)
            {
                _OrcaATTConfig = GetResourceData(OrcaATTConfig);
            }
            return _OrcaATTConfig;
        }

        /// <summary>
        /// Same selection order, applied to the Config_EVTARA resources.
        /// </summary>
        public static byte[] GetOrcaEVTARAConfigFile(OrcaDeviceType deviceType) 
        {
            if (OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                if (_SturgeonEVTARAConfig == null)
                {
                    _SturgeonEVTARAConfig = GetResourceData(SturgeonEVTARAConfig);
                }
                return _SturgeonEVTARAConfig;
            }
            else if (OrcaHandsetDevHost.IsTantor(deviceType))
            {
                if (_TantorEVTARAConfig == null)
                {
                    _TantorEVTARAConfig = GetResourceData(TantorEVTARAConfig);
                }
                return _TantorEVTARAConfig;
            }
            else if (deviceType == OrcaDeviceType.Sidewinder)
            {
                if(_SidewinderEVTARAConfig == null)
                {
                    _SidewinderEVTARAConfig = GetResourceData(SidewinderEVTARAConfig);
                }
                return _SidewinderEVTARAConfig;
            }
            if (_OrcaEVTARAConfig == null)
            {
                _OrcaEVTARAConfig = GetResourceData(OrcaEVTARAConfig);
            }
            return _OrcaEVTARAConfig;
        }

        /// <summary>
        /// en-US is always first in the result. Other entries come from resource names that contain
        /// "Strings.txt" and the device's folder name. The cache is rebuilt only when it is empty
        /// or when deviceType differs from the type it was built for, so alternating between two
        /// device types rescans the resource names on every call.
        /// </summary>
        public static CultureInfo[] GetAvailableOrcaLanguages(OrcaDeviceType deviceType)
        {
            if (_OrcaLanuages == null || _OrcaLanguagesDeviceType != deviceType)
            {
                List<CultureInfo> result = new List<CultureInfo>();
                result.Add(new CultureInfo("en-US"));
                string[] resourceNames = _MyAssembly.GetManifestResourceNames();
                // For device types not listed in the switch, the filter stays empty. Because
                // Contains("") is always true, the Strings.txt resources of every device folder
                // are then scanned.
                string deviceFilter = "";
                switch (deviceType)
                {
                    case OrcaDeviceType.HD4i:
                    case OrcaDeviceType.HD4iP:
                    case OrcaDeviceType.OLP_82:
                    case OrcaDeviceType.OLP_82P:
                        deviceFilter = "OLP_82_Firmware";
                        break;
                    case OrcaDeviceType.FVAi_2400:
                    case OrcaDeviceType.FVAi_2400_L:
                    case OrcaDeviceType.FVAi_2200:
                    case OrcaDeviceType.FVAi_2080:
                    case OrcaDeviceType.FVDi_2400:
                    case OrcaDeviceType.FVDi_2400_L:
                    case OrcaDeviceType.FVDi_2200:
                    case OrcaDeviceType.FVDi_2080:
                        deviceFilter = "FVi";
                        break;
                    case OrcaDeviceType.FiberChek:
                        deviceFilter = "FiberChek";
                        break;
                    case OrcaDeviceType.Sidewinder:
                        deviceFilter = "Sidewinder";
                        break;
                }
                foreach (string name in System.Linq.Enumerable.Where(resourceNames, e => e.Contains("Strings.txt") && e.Contains(deviceFilter)))
                {
                    // Takes the first lowercase-underscore-uppercase run in the name as the
                    // culture code. For example,
                    // "EVTARA.FIT.SmartClassFiber.FVi.de_DE.Strings.txt" yields "de_DE", which
                    // becomes the culture de-DE. new CultureInfo throws CultureNotFoundException
                    // for a code the platform does not know.
                    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(name, "[a-z]{2}_[A-Z]{2,3}");
                    if (m.Success)
                    {
                        CultureInfo lang = new CultureInfo(m.Value.Replace('_', '-'));
                        // Skips en-US because it was already added at the head of the list. This
                        // keeps the list from holding en-US twice when an en_US strings resource
                        // exists.
                        if (lang.Name != "en-US")
                        {
                            result.Add(lang);
                        }
                    }
                }
                _OrcaLanuages = result;
                _OrcaLanguagesDeviceType = deviceType;
            }
            // Returns a copy, so callers cannot change the cached list.
            return _OrcaLanuages.ToArray();
        }

        /// <summary>
        /// Refreshes the shared language cache for deviceType if needed, and throws
        /// ArgumentException for a culture that is not in it. It then loads three resources that
        /// share one path prefix and wraps them in an OrcaLanguagePack. Any of the three arrays is
        /// null when its resource is missing.
        /// </summary>
        public static OrcaLanguagePack GetOrcaLanguagePack(CultureInfo language, OrcaDeviceType deviceType)
        {
            if (_OrcaLanuages == null || _OrcaLanguagesDeviceType != deviceType)
            {
                GetAvailableOrcaLanguages(deviceType);
            }

            // Cultures are matched by Name only, so a CultureInfo built separately with the same
            // name, such as "fr-FR", is found.
            CultureInfo available = System.Linq.Enumerable.FirstOrDefault(_OrcaLanuages, c => c.Name == language.Name);
            if (available == null)
            {
                throw new ArgumentException("Orca language pack not found: " + language.Name);
            }

            // Resource names use underscores, so "de-DE" becomes "de_DE". The no-break hyphen
            // U+2011 is replaced as well.
            string languageSanitized = language != null ? language.Name.Replace('-', '_').Replace('‑', '_') : string.Empty; //replace hyphens and no-break hypen
            string deviceFilter = "";
            // Uses the OrcaHandsetDevHost checks rather than the switch in
            // GetAvailableOrcaLanguages, so the two methods only agree for device types that both
            // classify the same way.
            if (OrcaHandsetDevHost.IsOrca(deviceType))
            {
                deviceFilter = "OLP_82_Firmware";
            }
            else if (OrcaHandsetDevHost.IsSturgeon(deviceType))
            {
                deviceFilter = "FVi";
            }
            else if (deviceType == OrcaDeviceType.FiberChek)
            {
                deviceFilter = "FiberChek";
            }
            else if (deviceType == OrcaDeviceType.Sidewinder)
            {
                deviceFilter = "Sidewinder";
            }

            // For de-DE on an FVi device the prefix is "EVTARA.FIT.SmartClassFiber.FVi.de_DE",
            // followed by ".fonts.dat", ".bitmaps.dat.gz" and ".Strings.txt".
            string languagePackPath = string.Format("EVTARA.FIT.SmartClassFiber.{0}.{1}", deviceFilter, string.IsNullOrEmpty(languageSanitized) ? "en_US" : languageSanitized);
            byte[] fonts = GetResourceData(string.Format("{0}.fonts.dat", languagePackPath));
            // Only the bitmaps resource is read through DecompressStream. The fonts and strings
            // resources are read as stored.
            byte[] bitmaps = GetResourceData(string.Format("{0}.bitmaps.dat.gz", languagePackPath), true); //bitmaps are compressed
            byte[] strings = GetResourceData(string.Format("{0}.Strings.txt", languagePackPath));
            // The constructor takes bitmaps before fonts, which differs from the order they were
            // loaded in above, so the arguments have to be passed in this order.
            return new OrcaLanguagePack(language, bitmaps, fonts, strings);
        }
        #endregion
    }

    public class FirmwareData
    {
        public FirmwareData(byte[] data, Version version)
        {
            Data = data;
            Version = version;
        }

        public byte[] Data { get; private set; }
        public Version Version { get; private set; }
    }

    /// <summary>
    /// Holds one culture's bitmaps, fonts and strings, each exactly as returned by GetResourceData.
    /// Any of the three may be null, and none of them can be replaced after construction.
    /// </summary>
    public class OrcaLanguagePack
    {
        public OrcaLanguagePack(CultureInfo language, byte[] bitmapsData, byte[] fontsData, byte[] stringsData)
        {
            Language = language;
            BitmapsData = bitmapsData;
            FontsData = fontsData;
            StringsData = stringsData;
        }

        public CultureInfo Language { get; private set; }
        public byte[] BitmapsData { get; private set; }
        public byte[] FontsData { get; private set; }
        public byte[] StringsData { get; private set; }
    }
}
