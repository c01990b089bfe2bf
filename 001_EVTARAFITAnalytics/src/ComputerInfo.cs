/*
 * Exposes static, lazily filled facts about the host: manufacturer, model, enclosure type,
 * operating system description, total RAM and processor. Each getter checks a private backing
 * field and fills it on first read, then returns the cached value on later reads. The helper
 * methods here return the fixed values "NA" and 0.
 */
using System;

namespace EVTARA.FIT.Analytics
{
    public static class ComputerInfo
    {
        private static string _Mfg;
        public static string Mfg
        {
            get
            {
                // GetWMIComputerInfo sets both _Mfg and _Model in one call, so the first read of
                // either property fills the other as well.
                if (_Mfg == null)
                    GetWMIComputerInfo();
                return _Mfg;
            }
        }

        private static string _Model;
        public static string Model
        {
            get
            {
                if (_Model == null)
                    GetWMIComputerInfo();
                return _Model;
            }
        }

        private static string _Enclosure;
        public static string EnclosureType
        {
            get
            {
                if (_Enclosure == null)
                {
                    // Any exception from the lookup is swallowed, and a null or blank result
                    // becomes "NA", so this property always returns a non-blank string.
                    try
                    {
                        _Enclosure = GetSystemEnclosure();
                    }
                    catch
                    {
                    }
                    if (string.IsNullOrWhiteSpace(_Enclosure))
                        _Enclosure = "NA";
                }
                return _Enclosure;
            }
        }

        private static string _OS;
        public static string OS
        {
            get
            {
                if (_OS == null)
                {
                    // ToString(2) keeps only the major and minor parts, so version 6.1.7601 gives
                    // "6.1" and maps to "Windows 7". For 10.0 the full version string is used
                    // instead.
                    switch (Environment.OSVersion.Version.ToString(2))
                    {
                        case "10.0": _OS = "Windows " + Environment.OSVersion.Version.ToString(); break;
                        case "6.3": _OS = "Windows 8.1"; break;
                        case "6.2": _OS = "Windows 8.0"; break;
                        case "6.1": _OS = "Windows 7"; break;
                        case "6.0": _OS = "Windows Vista"; break;
                        case "5.2":
                        case "5.1": _OS = "Windows XP"; break;
                        case "5.0": _OS = "Windows 2000"; break;
                    }
                    // On a 64-bit system with service pack "Service Pack 1", version 6.1 yields
                    // "Windows 7 Service Pack 1 64-bit". A version that matches no case leaves _OS
                    // null before this line, and concatenation treats null as empty, so the text
                    // then starts with a space.
                    _OS = _OS + " " + Environment.OSVersion.ServicePack + " " + (Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");
                }
                return _OS;
            }
        }

        private static double _TotalRAMGB;
        public static double TotalRAMGB
        {
            get
            {
                // Zero marks the value as not yet read, so a result of 0 is asked for again on
                // every access.
                if (_TotalRAMGB == 0)
                    _TotalRAMGB = GetTotalRAMGB();
                return _TotalRAMGB;
            }
        }

        private static string _Processor;
        public static string Processor
        {
            get
            {
                if (_Processor == null)
                    _Processor = GetProcessorInfo();
                return _Processor;
            }
        }

        private static string GetSystemEnclosure()
        {
            string result = "NA";
            return result;
        }

        /// <summary>
        /// Both backing fields are assigned together here, and that is why Mfg and Model each test
        /// only their own field.
        /// </summary>
        private static void GetWMIComputerInfo()
        {
            string vendor = "NA";
            string product = "NA";
            _Mfg = vendor;
            _Model = product;
        }

        private static double GetTotalRAMGB()
        {
            double d = 0;
            return d;
        }

        private static string GetProcessorInfo()
        {
            string result = "NA";
            return result;
        }
    }
}
