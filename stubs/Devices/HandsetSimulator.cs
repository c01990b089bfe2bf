// Stand-in for the Sidewinder/FiberChek handset: answers the SCF protocol the way 012_EVTARAFITSmartClassFiber speaks to
// a handset (OrcaHandsetDevHost), its BTM microscope (BTMDeviceHost) and its power meter (OrcaOPMDevInterface).
namespace EVTARA.FIT.Stubs.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// A simulated Sidewinder handset: the P5000i's microscope behind the handset's own commands. Model "Sidewinder";
    /// STA sends its status (update, battery, profiles, app; the power meter module's is asked by OPMCXNSTATUS); battery
    /// level, volts and charge state follow BatteryPercent and ExternalPower; a clock (RTC, starting where a handset's clock starts after losing power) set
    /// by its parts or the epoch; auto-off and screen saver times, user info fields and language kept; profiles (SCF
    /// profile text) stored from uploads, and the one it comes with; video stopped by "MsgFilter V UW Off"; a pan motor across a 12-fiber ferrule and a focus motor whose
    /// distance from best focus sets the frames' focus quality (AUTOFOCUS TST finds it); a power meter module (attached by
    /// OPMConnected) reading InputPowerDBm.
    /// Its licences are not activated and no activation code is taken (SetLicenceActivated, for tests, changes that).
    /// </summary>
    public class HandsetSimulator : P5000iSimulator
    {
        private const int Fibers = 12;
        private const double FiberPitchUM = 250;
        private const double PanUMPerStep = 0.5;
        private const int FocusWidthSteps = 40;
        private static readonly DateTime ClockReset = new DateTime(1995, 3, 16);

        /// <summary>The profile a handset comes with (SCF profile text): IEC 61300-3-35's limits for single-mode PC.</summary>
        private static readonly string[] FactoryProfile =
        {
            "profilename \"SM PC IEC 61300-3-35\"", "fiberkind SM", "corediam 9", "claddingdiam 125", "findscratches on",
            "zon 0 name \"Core\"", "zon 0 active on", "zon 0 id 0", "zon 0 od 25", "zon 0 color 0xFF0000", "zon 0 maxnumscratch 0",
            "zon 0 maxnumdefect 0", "zon 1 name \"Cladding\"", "zon 1 active on", "zon 1 id 25", "zon 1 od 120", "zon 1 color 0x00FF00",
            "zon 1 maxscratchwidth 3", "zon 1 maxdefectdiam 5", "zon 1 mindefectdiam 2", "zon 1 maxnumdefect 5", "zon 2 name \"Contact\"",
            "zon 2 active on", "zon 2 id 130", "zon 2 od 250", "zon 2 color 0x0000FF", "zon 2 maxdefectdiam 10", "zon 3 active off",
            "zon 4 active off", "zon 5 active off"
        };

        private readonly Dictionary<string, KeyValuePair<string, byte[]>> _profiles = new Dictionary<string, KeyValuePair<string, byte[]>>();
        private readonly SortedDictionary<int, double> _wavelengths = new SortedDictionary<int, double> { { 1310, 0 }, { 1550, 0 } };
        private DateTime _clock = ClockReset;
        private DateTime _clockSetAt = DateTime.UtcNow;
        private double _panUM;
        private int _focusSteps;
        private int _bestFocusSteps = 60;
        private int _nextHandle = 1;
        private bool _opmConnected;

        /// <param name="imagePath">The end face the camera sees (PNG); null takes fiber_endface.png beside this assembly.</param>
        /// <param name="serialNumber">The serial number (hexadecimal digits: the unlock key is made from it).</param>
        public HandsetSimulator(string imagePath = null, string serialNumber = "7A0315")
            : base(imagePath, serialNumber)
        {
            foreach (string entry in new[] { "MOD=Sidewinder", "VER=1.6.1300.2450", "LABEL=C1524SW0315", "HW_ASM=3", "HW_VER=2",
                "APP=PCM", "LANGUAGE=en-US", "UPDATEINPROGRESS=FALSE", "OPMTYPE=STANDARD", "OPMCAL EXP_DATE=2027-06-30",
                "TIMEOUT 0 AUTOOFF=10MIN", "TIMEOUT 1 AUTOOFF=NEVER", "TIMEOUT 0 SCREENSAVER=5MIN", "TIMEOUT 1 SCREENSAVER=NEVER",
                "OPMFUNC WAVESEL=1310", "OPMFUNC THRESHOLD=-20.00", "OPMFUNC AUTOWAVE=OFF", "TESTONAUTOFOCUS=OFF", "AUTOFOCUSONINSERT=OFF",
                "NOTIFYAFONINSERT=OFF", "MINCENTRATIONUM=N/A", "OVERLAYMODE=RINGS", "SHOWCENTERINGLIMIT=OFF" })
                Set(entry);
            for (int field = 0; field <= 10; field++) Settings["USERINFO " + field + " VALUE"] = "";
            byte[] factoryProfile = Encoding.UTF8.GetBytes(string.Join("\r\n", FactoryProfile) + "\r\n");
            _profiles[(_nextHandle++).ToString(CultureInfo.InvariantCulture)] = new KeyValuePair<string, byte[]>(ProfileName(factoryProfile), factoryProfile);
        }

        /// <summary>The battery's charge in percent.</summary>
        public double BatteryPercent { get; set; } = 87;

        /// <summary>True while the handset is on its charger.</summary>
        public bool ExternalPower { get; set; }

        /// <summary>
        /// True while the power meter module is attached; attaching or detaching it is told to the host ("OPMCXNSTATUS = n").
        /// </summary>
        public bool OPMConnected
        {
            get { lock (SyncRoot) return _opmConnected; }
            set
            {
                lock (SyncRoot)
                {
                    if (_opmConnected == value) return;
                    _opmConnected = value;
                    Reply("OPMCXNSTATUS = " + (value ? 1 : 0));
                }
            }
        }

        /// <summary>The optical power at the power meter's input, in dBm (each reading varies from it by up to 0.05 dB).</summary>
        public double InputPowerDBm { get; set; } = -7.42;

        /// <summary>The fiber of the ferrule the microscope is over (0 to 11).</summary>
        public int FiberUnderView
        {
            get { lock (SyncRoot) return (int)Math.Round(_panUM / FiberPitchUM); }
        }

        protected override int KeyLength(string cmd)
        {
            switch (cmd)
            {
                case "TIMEOUT":
                case "USERINFO":
                case "OPMWAV":
                    return 3;
                case "OPMFUNC":
                case "OPMCAL":
                case "BATTERY":
                    return 2;
                default:
                    return base.KeyLength(cmd);
            }
        }

        protected override int FocusQuality()
        {
            double off = (_focusSteps - _bestFocusSteps) / (double)FocusWidthSteps;
            return (int)Math.Round(215 * Math.Exp(-off * off)) + Random.Next(-3, 4);
        }

        protected override int PanPixels()
        {
            double fromFiber = _panUM - FiberUnderView * FiberPitchUM;
            return (int)Math.Round(-fromFiber / Image.MicronsPerPixel);
        }

        protected override bool Execute(string cmd, string arg, string[] args, string line)
        {
            string value = args.Length > 2 ? args[2].ToUpperInvariant() : null;
            switch (cmd)
            {
                case "STA":
                    Reply("UPDATE = " + (Get("UPDATEINPROGRESS", "FALSE") == "TRUE" ? 1 : 0));
                    Reply("BATTERY LEVEL = " + Battery());
                    Reply("PROFILE COUNT = " + _profiles.Count);
                    Reply("APP = " + Settings["APP"]);
                    return true;
                case "MSGFILTER":
                    // "MsgFilter V UW On|Off": the live frames ('V') sent to the host over USB and Wi-Fi.
                    if (arg == "V" && args.Length > 3) SetVideo(args[3].ToUpperInvariant() == "ON" && IsLicensed(USBVideoLicence));
                    Reply("MSGFILTER V = " + Settings["VID"]);
                    return true;
                case "OPMCXNSTATUS":
                    Reply("OPMCXNSTATUS = " + (_opmConnected ? 1 : 0));
                    return true;
                case "UPDATE":
                    Reply("UPDATE = " + (Get("UPDATEINPROGRESS", "FALSE") == "TRUE" ? 1 : 0));
                    return true;
                case "BATTERY":
                    return AnswerBattery(arg, EmptyVolts + (FullVolts - EmptyVolts) * Battery() / 100, ExternalPower);
                case "RTC":
                    return Clock(arg, value);
                case "USERINFO":
                    if (args.Length < 4) return false;
                    Settings["USERINFO " + arg + " VALUE"] = string.Join(" ", args.Skip(3)).Trim('"').Trim();
                    return Answer("USERINFO " + arg + " VALUE", Settings["USERINFO " + arg + " VALUE"]);
                case "PROFILE":
                    return Profile(arg, args);
                case "PANMOTOR":
                    // "PANMOTOR MOVEREL steps speed": the motor moves the ferrule under the microscope, within its fibers.
                    int steps;
                    if (arg != "MOVEREL" || !int.TryParse(value, out steps)) return false;
                    _panUM = Math.Max(-FiberPitchUM / 2, Math.Min((Fibers - 0.5) * FiberPitchUM, _panUM + steps * PanUMPerStep));
                    return Answer("PANMOTOR MOVEREL", ((int)Math.Round(_panUM / PanUMPerStep)).ToString(CultureInfo.InvariantCulture));
                case "AUTOPAN":
                    // "AUTOPAN FIBER +1|-1": centres the next fiber that way.
                    int direction;
                    if (arg != "FIBER" || !int.TryParse(value, out direction)) return false;
                    _panUM = Math.Max(0, Math.Min(Fibers - 1, FiberUnderView + Math.Sign(direction))) * FiberPitchUM;
                    return Answer("AUTOPAN FIBER", FiberUnderView);
                case "FOCUSMOTOR":
                    int focusSteps;
                    if (arg == "MOVEREL" && int.TryParse(value, out focusSteps))
                    {
                        _focusSteps += focusSteps;
                        return Answer("FOCUSMOTOR MOVEREL", _focusSteps);
                    }
                    return (arg == "ENABLE" || arg == "DISABLE") && Answer("FOCUSMOTOR " + arg, 1);
                case "AUTOFOCUS":
                    if (arg != "TST") return false;
                    // The motor is swept through focus and left where the frames are sharpest.
                    _focusSteps = _bestFocusSteps;
                    return Answer("AUTOFOCUS TST", 0);
                case "OPMREAD":
                    return Answer("OPMREAD", Reading());
                case "OPMFUNC":
                    return OPMFunction(arg, value);
                case "OPMWAV":
                    if (args.Length > 1) return false;
                    foreach (var wavelength in _wavelengths)
                    {
                        Reply("OPMWAV " + wavelength.Key + " ENABLE = ON");
                        Reply("OPMWAV " + wavelength.Key + " REFERENCE = " + wavelength.Value.ToString("0.00", CultureInfo.InvariantCulture));
                    }
                    return true;
            }
            return base.Execute(cmd, arg, args, line);
        }

        private bool Answer(string key, object value)
        {
            Reply(key + " = " + Convert.ToString(value, CultureInfo.InvariantCulture));
            return true;
        }

        private int Battery()
        {
            return (int)Math.Round(Math.Max(0, Math.Min(100, BatteryPercent)));
        }

        /// <summary>
        /// RTC EPOCH [seconds], RTC SEC|MIN|HOUR|YEAR|MONTH|DAY [n]: the clock runs on from where it was last set; a part
        /// set is answered in a text frame.
        /// </summary>
        private bool Clock(string part, string value)
        {
            DateTime now = _clock + (DateTime.UtcNow - _clockSetAt);
            int n;
            bool set = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
            try
            {
                switch (part)
                {
                    case "EPOCH": if (set) now = new DateTime(1970, 1, 1).AddSeconds(n); break;
                    case "SEC": if (set) now = now.AddSeconds(n - now.Second); n = now.Second; break;
                    case "MIN": if (set) now = now.AddMinutes(n - now.Minute); n = now.Minute; break;
                    case "HOUR": if (set) now = now.AddHours(n - now.Hour); n = now.Hour; break;
                    case "YEAR": if (set) now = now.AddYears(n - now.Year); n = now.Year; break;
                    case "MONTH": if (set) now = now.AddMonths(n - now.Month); n = now.Month; break;
                    case "DAY": if (set) now = now.AddDays(n - now.Day); n = now.Day; break;
                    default: return false;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
            _clock = now;
            _clockSetAt = DateTime.UtcNow;
            if (part == "EPOCH") return Answer("RTC EPOCH", (long)(now - new DateTime(1970, 1, 1)).TotalSeconds);
            SendFrame((byte)'T', Encoding.UTF8.GetBytes("RTC " + part + " = " + n.ToString(CultureInfo.InvariantCulture)));
            return true;
        }

        /// <summary>
        /// PROFILE COUNT, DIR ("PROFILE "name" = handle" each), GET handle (the file in an 'L' frame), SAVEUPL [handle]
        /// (the last upload kept under a new or the given handle), DEL handle, APPLY [handle].
        /// </summary>
        private bool Profile(string sub, string[] args)
        {
            string handle = args.Length > 2 ? args[2].Trim('"') : null;
            KeyValuePair<string, byte[]> profile;
            switch (sub)
            {
                case "COUNT":
                    return Answer("PROFILE COUNT", _profiles.Count);
                case "DIR":
                    foreach (var stored in _profiles) Reply("PROFILE \"" + stored.Value.Key + "\" = " + stored.Key);
                    return true;
                case "GET":
                    if (handle == null || !_profiles.TryGetValue(handle, out profile)) return Answer("PROFILE GET", -2);
                    var file = new byte[14 + profile.Value.Length];
                    file[0] = 0x50;
                    Encoding.ASCII.GetBytes("P" + handle + ".PRO", 0, Math.Min(12, handle.Length + 5), file, 1);
                    Array.Copy(profile.Value, 0, file, 14, profile.Value.Length);
                    SendFrame((byte)'L', file);
                    return true;
                case "SAVEUPL":
                    byte[] data = LastUpload;
                    string name = data == null ? null : ProfileName(data);
                    if (name == null) return Answer("PROFILE SAVEUPL", -2);
                    handle = handle ?? (_nextHandle++).ToString(CultureInfo.InvariantCulture);
                    _profiles[handle] = new KeyValuePair<string, byte[]>(name, data);
                    Reply("PROFILE SAVEUPL = 1, HANDLE = " + handle);
                    return true;
                case "DEL":
                    return Answer("PROFILE DEL", handle != null && _profiles.Remove(handle) ? 1 : -2);
                case "APPLY":
                    if (handle != null && _profiles.ContainsKey(handle)) Settings["PROFILE APPLY"] = handle;
                    return Answer("PROFILE APPLY", Get("PROFILE APPLY", "0"));
            }
            return false;
        }

        /// <summary>A profile file's name: its profilename line (SCF profile text); null when it names none.</summary>
        private static string ProfileName(byte[] data)
        {
            var match = System.Text.RegularExpressions.Regex.Match(Encoding.UTF8.GetString(data), "^profilename \"([^\"]*)\"", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>OPMFUNC WAVESEL|THRESHOLD|AUTOWAVE [value], SETREF, ADDWAVE|DELWAVE nm, NUMWAVELENGTHS.</summary>
        private bool OPMFunction(string function, string value)
        {
            int wavelength;
            switch (function)
            {
                case "WAVESEL":
                    if (value != null && (!int.TryParse(value, out wavelength) || !_wavelengths.ContainsKey(wavelength))) return Answer("OPMFUNC WAVESEL", -1);
                    break;
                case "THRESHOLD":
                    double threshold;
                    if (value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out threshold))
                        value = threshold.ToString("0.00", CultureInfo.InvariantCulture);
                    break;
                case "AUTOWAVE":
                    break;
                case "SETREF":
                    int selected = int.Parse(Settings["OPMFUNC WAVESEL"], CultureInfo.InvariantCulture);
                    _wavelengths[selected] = Math.Round(InputPowerDBm, 2);
                    return Answer("OPMFUNC SETREF", _wavelengths[selected].ToString("0.00", CultureInfo.InvariantCulture));
                case "ADDWAVE":
                    bool added = int.TryParse(value, out wavelength) && wavelength >= 800 && wavelength <= 1700;
                    if (added && !_wavelengths.ContainsKey(wavelength)) _wavelengths[wavelength] = 0;
                    return Answer("OPMFUNC ADDWAVE", added ? wavelength : -1);
                case "DELWAVE":
                    bool deleted = int.TryParse(value, out wavelength) && _wavelengths.Count > 1 && _wavelengths.Remove(wavelength);
                    if (deleted && Settings["OPMFUNC WAVESEL"] == value) Settings["OPMFUNC WAVESEL"] = _wavelengths.Keys.First().ToString(CultureInfo.InvariantCulture);
                    return Answer("OPMFUNC DELWAVE", deleted ? wavelength : -1);
                case "NUMWAVELENGTHS":
                    return Answer("OPMFUNC NUMWAVELENGTHS", _wavelengths.Count);
                default:
                    return false;
            }
            if (value != null) Settings["OPMFUNC " + function] = value;
            return Answer("OPMFUNC " + function, Settings["OPMFUNC " + function]);
        }

        /// <summary>
        /// A reading: power (dBm) | modulation frequency (0, none) | range resistor | wavelength | threshold exceeded |
        /// auto wavelength | reference of the wavelength.
        /// </summary>
        private string Reading()
        {
            int wavelength = int.Parse(Settings["OPMFUNC WAVESEL"], CultureInfo.InvariantCulture);
            double power = InputPowerDBm + (Random.NextDouble() - 0.5) * 0.1;
            double threshold = double.Parse(Settings["OPMFUNC THRESHOLD"], CultureInfo.InvariantCulture);
            return string.Format(CultureInfo.InvariantCulture, "{0:0.00}|0|{1}|{2}|{3}|{4}|{5:0.00}", power, power > -30 ? 1 : 2, wavelength,
                power < threshold ? 1 : 0, Settings["OPMFUNC AUTOWAVE"], _wavelengths[wavelength]);
        }
    }
}
