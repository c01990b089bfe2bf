// Stand-in for what every SmartClassFiber (SCF) device shares: the SCF protocol as 012_EVTARAFITSmartClassFiber speaks it
// (text commands in, framed replies out), the device's settings, unlock, uploads and firmware flash, licences and, for a
// device with a camera, live video, stills and inspection.
namespace EVTARA.FIT.Stubs.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    /// <summary>
    /// A simulated SCF device. In: text commands "\rCMD args\r" (and raw upload bytes after an accepted "UPL").
    /// Out: frames "\\--" + 3-digit sequence + type + 32-bit little-endian length + payload + "--//" + sequence + type;
    /// text answers "CMD = value" ('N'), "??CMD??" for commands it does not know; with a camera (Image) live 'V' frames,
    /// still 'S' frames (CAP) and the inspection report 'I' (TST) computed from the image and the profile's zones.
    /// Its licences (FCMOBILE, PASSFAIL, USBVIDEO) are not activated and no activation code is taken; only
    /// SetLicenceActivated (for tests) changes that. A device answers its own commands in Execute(cmd, arg, args, line).
    /// </summary>
    public abstract class SCFDeviceSimulator : DeviceSimulator
    {
        public const string FCMobileLicence = "FCMOBILE";
        public const string PassFailLicence = "PASSFAIL";
        public const string USBVideoLicence = "USBVIDEO";

        /// <summary>The voltage of a device's cell when empty and when full.</summary>
        protected const double EmptyVolts = 3.3, FullVolts = 4.2;

        private const int FramesPerSecond = 4;
        private const int UploadAccepted = 3;
        private static readonly Regex Tokens = new Regex("\"[^\"]*\"|[^ ]+");
        private static readonly Regex FirmwareVersionRecords = new Regex(":100000004A445355([0-9A-F]{24})[0-9A-F]{2}\\s*:10001000([0-9A-F]{8})");

        protected readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        protected readonly Random Random = new Random();
        private readonly HashSet<string> _activatedLicences = new HashSet<string>();
        private readonly MemoryStream _line = new MemoryStream();
        private Timer _videoTimer;
        private int _sequence;
        private int _frameID;
        private int _challenge;
        private bool _unlocked;
        private int _uploadSize;
        private int _uploadRemaining;
        private int _uploadChecksum;
        private MemoryStream _upload;

        /// <summary>
        /// The end face the device's camera sees; null for a device without a camera.
        /// </summary>
        protected EndfaceImage Image { get; set; }

        /// <summary>
        /// True once every byte of the last accepted upload came in; a new UPL clears it.
        /// </summary>
        protected bool UploadComplete { get; set; }

        /// <summary>
        /// For tests only: activates (or deactivates) one of the device's licences, named by FCMobileLicence,
        /// PassFailLicence or USBVideoLicence.
        /// </summary>
        public void SetLicenceActivated(string licence, bool activated)
        {
            lock (SyncRoot)
            {
                if (activated) _activatedLicences.Add(licence.ToUpperInvariant());
                else _activatedLicences.Remove(licence.ToUpperInvariant());
            }
        }

        public string SerialNumber
        {
            get { return Settings["SNO"]; }
        }

        public override void Disconnected()
        {
            lock (SyncRoot)
            {
                StopVideo();
                if (Settings.ContainsKey("VID")) Settings["VID"] = "OFF";
                _line.SetLength(0);
                _uploadRemaining = 0;
            }
            base.Disconnected();
        }

        public override void Dispose()
        {
            StopVideo();
            base.Dispose();
        }

        /// <summary>
        /// The bytes of the last upload that came to its end; null before one did.
        /// </summary>
        protected byte[] LastUpload
        {
            get { return _upload != null && _uploadRemaining == 0 ? _upload.ToArray() : null; }
        }

        protected bool IsLicensed(string licence)
        {
            return _activatedLicences.Contains(licence);
        }

        protected override void OnInput(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (_uploadRemaining > 0)
                {
                    _uploadChecksum += data[i];
                    _upload.WriteByte(data[i]);
                    if (--_uploadRemaining == 0)
                    {
                        UploadComplete = true;
                        Reply(string.Format(CultureInfo.InvariantCulture, "UPL = {0} : {1} 0x{2:X}", UploadAccepted, _uploadSize, _uploadChecksum));
                    }
                }
                else if (data[i] != '\r')
                {
                    _line.WriteByte(data[i]);
                }
                else if (_line.Length > 0)
                {
                    string line = Encoding.UTF8.GetString(_line.ToArray()).Trim();
                    _line.SetLength(0);
                    if (line.Length > 0) Execute(line);
                }
            }
        }

        /// <summary>
        /// Answers a command of this device; false leaves it to the commands all SCF devices share and to the settings.
        /// </summary>
        protected abstract bool Execute(string cmd, string arg, string[] args, string line);

        /// <summary>
        /// How many words of a command name its setting ("CAL 0 NAME", "USBENUM COUNT", "MAG").
        /// </summary>
        protected virtual int KeyLength(string cmd)
        {
            return (cmd == "ZON" || cmd == "CAL") ? 3 : (cmd == "USBENUM" || cmd == "RTC") ? 2 : 1;
        }

        private void Execute(string line)
        {
            string[] args = Tokens.Matches(line).Cast<Match>().Select(m => m.Value).ToArray();
            string cmd = args[0].ToUpperInvariant();
            string arg = args.Length > 1 ? args[1].ToUpperInvariant() : null;
            if (Execute(cmd, arg, args, line)) return;
            switch (cmd)
            {
                case "NOP":
                    return;
                case "ECH":
                    Reply("ECH = " + line.Substring(3).Trim());
                    return;
                case "TIM":
                    Reply("TIM = " + Now());
                    return;
                case "ULK":
                    Reply("ULK = " + (_unlocked ? "UNLOCKED" : "LOCKED"));
                    if (!_unlocked) SendChallenge();
                    return;
                case "CHG":
                    SendChallenge();
                    return;
                case "RSP":
                    uint response;
                    _unlocked |= _challenge != 0 && uint.TryParse(arg, out response) && response == ExpectedResponse();
                    _challenge = 0;
                    Reply("RSP = " + (_unlocked ? 1 : 0));
                    return;
                case FCMobileLicence:
                case PassFailLicence:
                case USBVideoLicence:
                    Reply(cmd + " = " + (_activatedLicences.Contains(cmd) ? "ENABLED" : "DISABLED"));
                    return;
                case "VID":
                    if (Image == null) break;
                    if (arg != null) SetVideo(arg == "ON" && IsLicensed(USBVideoLicence));
                    Reply("VID = " + Settings["VID"]);
                    return;
                case "CAP":
                    if (Image == null) break;
                    Capture();
                    return;
                case "TST":
                    if (Image == null) break;
                    Test();
                    return;
                case "CAL":
                    if (args.Length == 1)
                    {
                        foreach (var setting in Settings.Where(s => s.Key.StartsWith("CAL ")).ToList()) Reply(setting.Key + " = " + setting.Value);
                        return;
                    }
                    break;
                case "UPL":
                    _uploadSize = _uploadRemaining = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 0;
                    _uploadChecksum = 0;
                    UploadComplete = false;
                    _upload = new MemoryStream();
                    Reply("UPL = " + UploadAccepted);
                    return;
                case "FBI":
                    // The flash: a whole upload read as a firmware image; its version becomes the device's own.
                    string version = UploadComplete ? ImageVersion(LastUpload) : null;
                    if (version != null) Settings["VER"] = version;
                    Reply("FBI = " + (version != null ? 1 : 0));
                    UploadComplete = false;
                    return;
                case "RST":
                    Restart();
                    return;
                case "RTC":
                    if (arg == "EPOCH")
                    {
                        Reply("RTC EPOCH = " + Now());
                        return;
                    }
                    break;
            }

            // Settings: "KEY" asks, "KEY value" sets; either way the device answers "KEY = value".
            int keyLength = KeyLength(cmd);
            string key = string.Join(" ", args.Take(keyLength)).ToUpperInvariant();
            if (args.Length < keyLength || (keyLength == 1 && !Settings.ContainsKey(key)))
            {
                Reply("??" + line + "??");
                return;
            }
            if (args.Length > keyLength) Settings[key] = string.Join(" ", args.Skip(keyLength));
            string value;
            Reply(Settings.TryGetValue(key, out value) ? key + " = " + value : "??" + line + "??");
        }

        /// <summary>
        /// The version an Intel HEX firmware image carries: the record at 0000 holding "JDSU" and the major, minor and build
        /// numbers, the one at 0010 the revision (32-bit little-endian each); null for an image without one.
        /// </summary>
        private static string ImageVersion(byte[] image)
        {
            Match records = FirmwareVersionRecords.Match(Encoding.ASCII.GetString(image));
            if (!records.Success) return null;
            string digits = records.Groups[1].Value + records.Groups[2].Value;
            return string.Join(".", Enumerable.Range(0, 4).Select(i => Enumerable.Range(0, 4).Reverse()
                .Aggregate(0, (n, j) => (n << 8) | Convert.ToByte(digits.Substring(8 * i + 2 * j, 2), 16))));
        }

        private void SendChallenge()
        {
            // A challenge stands until a response is taken (the one sent after ULK is the one CHG asks again).
            if (_challenge == 0) _challenge = Random.Next(1, int.MaxValue);
            Reply(string.Format(CultureInfo.InvariantCulture, "CHG = 0x{0:X8}", _challenge));
        }

        /// <summary>
        /// The answer the device takes to its challenge: the challenge XOR a key made from the serial number,
        /// the key's halves rotated by the challenge's lowest and highest bytes.
        /// </summary>
        private uint ExpectedResponse()
        {
            int serial;
            int.TryParse(SerialNumber, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out serial);
            int key = 0x5553444A ^ serial;
            int low = key & 0xFFFF, high = (key >> 16) & 0xFFFF;
            int right = (_challenge & 0xFF) % 16, left = ((_challenge >> 24) & 0xFF) % 16;
            int lowRotated = ((low >> right) | (low << (16 - right))) & 0xFFFF;
            int highRotated = ((high << left) | (high >> (16 - left))) & 0xFFFF;
            return (uint)(_challenge ^ ((highRotated << 16) | lowRotated));
        }

        protected void SetVideo(bool on)
        {
            Settings["VID"] = on ? "ON" : "OFF";
            if (on && _videoTimer == null)
                _videoTimer = new Timer(o => { lock (SyncRoot) if (_videoTimer != null) SendImage((byte)'V', IsHighMag()); }, null, 0, 1000 / FramesPerSecond);
            else if (!on)
                StopVideo();
        }

        private void StopVideo()
        {
            if (_videoTimer != null) _videoTimer.Dispose();
            _videoTimer = null;
        }

        protected bool IsHighMag()
        {
            return Get("MAG", "LOW").ToUpperInvariant() == "HIGH";
        }

        private void Capture()
        {
            Reply("CAP = STARTED");
            bool licensed = IsLicensed(USBVideoLicence);
            if (licensed) SendImage((byte)'S', IsHighMag());
            Reply("CAP = " + (licensed ? 1 : 0));
        }

        /// <summary>
        /// TST: both still images, then the inspection report computed from the image and the profile's zones, then the
        /// test's error code (0, or -3/-4 when the pass/fail or USB video licence is not activated).
        /// </summary>
        private void Test()
        {
            Reply("TST = STARTED");
            int error = !IsLicensed(PassFailLicence) ? -3 : !IsLicensed(USBVideoLicence) ? -4 : 0;
            if (error == 0)
            {
                SendImage((byte)'S', false);
                SendImage((byte)'S', true);
                SendFrame((byte)'I', Encoding.UTF8.GetBytes(InspectionReport()));
            }
            Reply("TST = " + error);
        }

        private string InspectionReport()
        {
            var zones = new List<Dictionary<string, string>>();
            for (int i = 0; i < 6; i++)
            {
                string prefix = "ZON " + i + " ";
                if (Get(prefix + "ACTIVE", "OFF").ToUpperInvariant() != "ON") continue;
                zones.Add(Settings.Where(s => s.Key.StartsWith(prefix)).ToDictionary(s => s.Key.Substring(prefix.Length), s => s.Value.Trim('"')));
            }
            double outer = zones.Select(z => Limit(z, "OD", 0)).DefaultIfEmpty(0).Max();
            var particles = Image.FindParticles(outer / 2);

            var result = new StringBuilder();
            var definitions = new StringBuilder();
            bool passesAll = true;
            foreach (var zone in zones)
            {
                double inner = Limit(zone, "ID", 0) / 2, outerRadius = Limit(zone, "OD", 0) / 2;
                var counted = particles.Where(p => p.RadiusUM >= inner && p.RadiusUM < outerRadius && p.DiameterUM >= Limit(zone, "MINDIRTDIAM", 0)).ToList();
                double maxDiam = counted.Select(p => p.DiameterUM).DefaultIfEmpty(0).Max();
                double maxArea = counted.Select(p => p.AreaUM2).DefaultIfEmpty(0).Max();
                double sumDiam = counted.Sum(p => p.DiameterUM), sumArea = counted.Sum(p => p.AreaUM2);
                int mask = (maxDiam > Limit(zone, "MAXDIRTDIAM") ? 0x01 : 0) | (maxArea > Limit(zone, "MAXDIRTAREA") ? 0x02 : 0)
                    | (sumDiam > Limit(zone, "MAXSUMDIRTDIAM") ? 0x04 : 0) | (sumArea > Limit(zone, "MAXSUMDIRTAREA") ? 0x08 : 0)
                    | (counted.Count > Limit(zone, "MAXNUMDIRT") ? 0x10 : 0) | (maxDiam > Limit(zone, "MAXDEFECTDIAM") ? 0x1000 : 0)
                    | (sumArea > Limit(zone, "MAXSUMDEFECTAREA") ? 0x2000 : 0) | (counted.Count > Limit(zone, "MAXNUMDEFECT") ? 0x4000 : 0);
                passesAll &= mask == 0;
                string name = Escape(zone.ContainsKey("NAME") ? zone["NAME"] : "Zone");
                result.AppendFormat(CultureInfo.InvariantCulture,
                    "<InspectionZone ZoneName=\"{0}\" ZoneColor=\"{1}\" ResultMask=\"0x{2:X}\"><Passes>{3}</Passes><PassesDirt>{4}</PassesDirt>"
                    + "<PassesChips>True</PassesChips><PassesDefects>{5}</PassesDefects><PassesScratches>True</PassesScratches>"
                    + "<InnerDiameterUM>{6:F2}</InnerDiameterUM><OuterDiameterUM>{7:F2}</OuterDiameterUM><DirtParticleCount>{8}</DirtParticleCount>"
                    + "<DirtParticleAreaUM2>{9:F2}</DirtParticleAreaUM2><ChipParticleCount>0</ChipParticleCount><ScratchCount>0</ScratchCount>"
                    + "<DefectParticleCount>{8}</DefectParticleCount><DefectParticleAreaUM2>{9:F2}</DefectParticleAreaUM2></InspectionZone>",
                    name, Get(zone, "COLOR", "0x00FF00"), mask, mask == 0, (mask & 0x1F) == 0, (mask & 0x7000) == 0, inner * 2, outerRadius * 2, counted.Count, sumArea);
                definitions.AppendFormat("<ZoneDefinition ZoneName=\"{0}\">", name);
                foreach (var param in zone.Where(p => p.Key != "ACTIVE" && p.Key != "NAME"))
                {
                    string tag = param.Key + (param.Key.EndsWith("AREA") ? "UM2" : param.Key.StartsWith("MAXNUM") || param.Key == "COLOR" || param.Key == "HASEXCLUSIONZONE" ? "" : "UM");
                    definitions.AppendFormat("<{0}>{1}</{0}>", tag, Escape(param.Value));
                }
                definitions.Append("</ZoneDefinition>");
            }

            var report = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><InspectionSummary Version=\"2.1\">");
            report.AppendFormat("<Label>{0}</Label><FiberKind>{1}</FiberKind><InspectionResult>{2}</InspectionResult>",
                Escape(Settings["LABEL"]), Escape(Settings["FIBERKIND"]), passesAll ? "PASS" : "FAIL");
            report.AppendFormat("<DetailedInspectionResult Version=\"2.0\"><Passes>{0}</Passes><PassesEpoxyRingGap>True</PassesEpoxyRingGap>"
                + "<PassesCoreSaturation>True</PassesCoreSaturation><InspectionZones>{1}</InspectionZones></DetailedInspectionResult>", passesAll, result);
            report.AppendFormat("<ZoneDefinitions>{0}</ZoneDefinitions>", definitions);
            report.AppendFormat(CultureInfo.InvariantCulture, "<RawInspectionResult Version=\"1.1\" Magnification=\"Low\"><XGlassPix>{0:F2}</XGlassPix>"
                + "<YGlassPix>{1:F2}</YGlassPix><UMPerPixel>{2:F4}</UMPerPixel><CoreDiameterUM>{3}</CoreDiameterUM><CladdingDiameterUM>{4}</CladdingDiameterUM>"
                + "<CoreSaturationPercent>0.00</CoreSaturationPercent><Scratches /><Particles>",
                Image.CenterX, Image.CenterY, Image.MicronsPerPixel, Settings["COREDIAM"], Settings["CLADDINGDIAM"]);
            int label = 1;
            foreach (var p in particles)
            {
                report.AppendFormat(CultureInfo.InvariantCulture, "<Particle Version=\"1.1\" Kind=\"Dirt\"><Label>{0}</Label><MinRadiusUM>{1:F4}</MinRadiusUM>"
                    + "<MaxRadiusUM>{2:F4}</MaxRadiusUM><DiameterUM>{3:F4}</DiameterUM><AreaUM2>{4:F4}</AreaUM2><XCentroidUM>{5:F4}</XCentroidUM>"
                    + "<YCentroidUM>{6:F4}</YCentroidUM></Particle>", label++, p.MinRadiusUM, p.MaxRadiusUM, p.DiameterUM, p.AreaUM2, p.XUM, p.YUM);
            }
            report.Append("</Particles></RawInspectionResult></InspectionSummary>");
            return report.ToString();
        }

        private static string Get(Dictionary<string, string> zone, string param, string fallback)
        {
            string value;
            return zone.TryGetValue(param, out value) ? value : fallback;
        }

        /// <summary>A zone's limit; a missing limit or "inf" is no limit.</summary>
        private static double Limit(Dictionary<string, string> zone, string param, double fallback = double.PositiveInfinity)
        {
            double value;
            return double.TryParse(Get(zone, param, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        /// <summary>
        /// A 'V' or 'S' frame: sequence id, bytes per pixel, width, height, focus quality and high-water mark,
        /// nm per pixel, fiber centre (tenths of a pixel), the pixels, and for a still two bytes of raw focus.
        /// </summary>
        protected void SendImage(byte type, bool highMag)
        {
            int w = Image.Width, h = Image.Height, zoom = highMag ? 2 : 1, pan = PanPixels() * zoom;
            byte[] pixels = Image.View(highMag);
            if (pan != 0) pixels = Shift(pixels, w, pan);
            byte[] payload = new byte[14 + pixels.Length + (type == 'S' ? 2 : 0)];
            int focus = FocusQuality();
            double centerX = (highMag ? w / 2.0 : Image.CenterX) + pan, centerY = highMag ? h / 2.0 : Image.CenterY;
            payload[0] = (byte)_frameID++;
            payload[1] = 1;
            PutUInt16(payload, 2, w);
            PutUInt16(payload, 4, h);
            payload[6] = (byte)focus;
            payload[7] = 220;
            PutUInt16(payload, 8, (int)Math.Round(Image.MicronsPerPixel * 1000 / zoom));
            PutUInt16(payload, 10, (int)Math.Round(10 * centerX));
            PutUInt16(payload, 12, (int)Math.Round(10 * centerY));
            Array.Copy(pixels, 0, payload, 14, pixels.Length);
            if (type == 'S') PutUInt16(payload, 14 + pixels.Length, focus * 4);
            SendFrame(type, payload);
        }

        /// <summary>
        /// The focus quality the camera measures in a frame (0 to 255).
        /// </summary>
        protected virtual int FocusQuality()
        {
            return 200 + Random.Next(-8, 9);
        }

        /// <summary>
        /// How far (low-magnification pixels, to the right) the camera's view has moved the end face.
        /// </summary>
        protected virtual int PanPixels()
        {
            return 0;
        }

        /// <summary>
        /// The rows of an image moved sideways; what comes in at the edge repeats the edge pixel.
        /// </summary>
        private static byte[] Shift(byte[] pixels, int width, int by)
        {
            var shifted = new byte[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                int x = i % width;
                shifted[i] = pixels[i - x + Math.Max(0, Math.Min(width - 1, x - by))];
            }
            return shifted;
        }

        /// <summary>
        /// Answers "BATTERY LEVEL|VOLTS|CHARGESTATE|HEALTH" for a cell at that voltage (level 0 at EmptyVolts, 100 at
        /// FullVolts), on its charger or not; false for another question.
        /// </summary>
        protected bool AnswerBattery(string arg, double volts, bool externalPower)
        {
            int level = (int)Math.Round(100 * Math.Max(0, Math.Min(1, (volts - EmptyVolts) / (FullVolts - EmptyVolts))));
            string value = arg == "LEVEL" ? level.ToString(CultureInfo.InvariantCulture)
                : arg == "VOLTS" ? volts.ToString("0.00", CultureInfo.InvariantCulture)
                : arg == "CHARGESTATE" ? (!externalPower ? "DISCHARGING" : level < 100 ? "CHARGING" : "FULL")
                : arg == "HEALTH" ? (volts < EmptyVolts - 0.3 ? "DEAD" : "GOOD") : null;
            if (value != null)
                Reply("BATTERY " + arg + " = " + value);
            return value != null;
        }

        protected void Reply(string text)
        {
            SendFrame((byte)'N', Encoding.UTF8.GetBytes(text));
        }

        protected void SendFrame(byte type, byte[] payload)
        {
            byte[] sequence = Encoding.ASCII.GetBytes((_sequence++ % 1000).ToString("D3", CultureInfo.InvariantCulture));
            var frame = new MemoryStream();
            frame.Write(new byte[] { 0x5C, 0x5C, 0x2D, 0x2D }, 0, 4);
            frame.Write(sequence, 0, 3);
            frame.WriteByte(type);
            frame.Write(new[] { (byte)payload.Length, (byte)(payload.Length >> 8), (byte)(payload.Length >> 16), (byte)(payload.Length >> 24) }, 0, 4);
            frame.Write(payload, 0, payload.Length);
            frame.Write(new byte[] { 0x2D, 0x2D, 0x2F, 0x2F }, 0, 4);
            frame.Write(sequence, 0, 3);
            frame.WriteByte(type);
            Output(frame.ToArray());
        }

        protected void Set(string entry)
        {
            int split = entry.IndexOf('=');
            Settings[entry.Substring(0, split)] = entry.Substring(split + 1);
        }

        protected string Get(string key, string fallback)
        {
            string value;
            return Settings.TryGetValue(key, out value) ? value : fallback;
        }

        private static void PutUInt16(byte[] data, int index, int value)
        {
            data[index] = (byte)value;
            data[index + 1] = (byte)(value >> 8);
        }

        protected static string Now()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
        }

        protected static string Format(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        protected static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }
    }
}
