// Stand-in for the Minnow USB optical power meter (MP-60): answers the 8-byte HID reports 014_EVTARAFITUSBPowerMeter sends.
namespace EVTARA.FIT.Stubs.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A simulated Minnow. In: reports whose first byte is the command (0x10 reading, 0x20 set wavelength, 0x21 wavelength,
    /// 0x22 auto wavelength, 0x23/0x24 add/delete a stored wavelength, 0x26 stored wavelengths, 0x29 permanent power,
    /// 0x40/0x41 set/get threshold, 0x42 reference mode, 0x43 set reference, 0x70 firmware, 0x72 device type,
    /// 0x73 power level, 0x80 serial number, 0x81 unlock challenge, 0x82 unlock, 0x84/0x85 stored value count/clear,
    /// 0x86 a stored value; the meter stores a reading with StoreReading, as its own store button does).
    /// Out: 8-byte reports, the answer's code first; a reading comes as two reports (0x11, 0x12), the stored wavelengths as three (0x26-0x28).
    /// </summary>
    public class MinnowSimulator : DeviceSimulator
    {
        public const int ReportSize = 8;
        private const byte MP60 = 1;
        private static readonly int[] CalibratedWavelengths = { 850, 1300, 1310, 1490, 1550, 1625 };

        private readonly List<int> _storedWavelengths = new List<int> { 1310, 1550 };
        private readonly List<byte[]> _storedValues = new List<byte[]>();
        private readonly Random _random = new Random();
        private readonly byte[] _serialNumber;
        private byte[] _challenge;
        private int _wavelength = 1310;
        private double _threshold = -20.0;
        private bool _autoWavelength;
        private bool _permanentPower;
        private bool _refMode;
        private double _reference;

        /// <param name="serialNumber">The serial number: 7 bytes (the unlock answer is made from it).</param>
        public MinnowSimulator(byte[] serialNumber = null)
        {
            _serialNumber = serialNumber ?? new byte[] { (byte)'M', (byte)'N', 0x01, 0x23, 0x45, 0x67, 0x89 };
        }

        /// <summary>The optical power at the meter's input, in dBm (each reading varies from it by up to 0.05 dB).</summary>
        public double InputPowerDBm { get; set; } = -12.35;

        public bool IsUnlocked { get; private set; }

        /// <summary>
        /// Stores a reading as the meter's store button does: wavelength (big-endian), frequency / 10, reference mode,
        /// sign, |dBm| as whole and hundredths; 0x84 counts the stored readings, 0x86 hands one out, 0x85 clears them.
        /// </summary>
        public void StoreReading()
        {
            lock (SyncRoot)
            {
                double reading = InputPowerDBm - (_refMode ? _reference : 0);
                int hundredths = (int)Math.Round(Math.Abs(reading) * 100);
                _storedValues.Add(new[] { (byte)(_wavelength >> 8), (byte)_wavelength, (byte)0, (byte)(_refMode ? 1 : 0),
                    (byte)(reading < 0 ? 1 : 0), (byte)(hundredths / 100), (byte)(hundredths % 100) });
            }
        }

        protected override void OnInput(byte[] report)
        {
            if (report == null || report.Length == 0) return;
            byte arg = report.Length > 1 ? report[1] : (byte)0;
            switch (report[0])
            {
                case 0x10:
                    SendReading();
                    break;
                case 0x20:
                    int wavelength = ReadInt16(report, 1);
                    if (CalibratedWavelengths.Contains(wavelength)) _wavelength = wavelength;
                    Send(0x21, (byte)(_wavelength >> 8), (byte)_wavelength);
                    break;
                case 0x21:
                    Send(0x21, (byte)(_wavelength >> 8), (byte)_wavelength);
                    break;
                case 0x22:
                    _autoWavelength = arg == 1;
                    Send(0x22, arg);
                    break;
                case 0x23:
                case 0x24:
                    int stored = ReadInt16(report, 1);
                    bool done = report[0] == 0x23
                        ? CalibratedWavelengths.Contains(stored) && !_storedWavelengths.Contains(stored) && _storedWavelengths.Count < 10
                        : _storedWavelengths.Contains(stored);
                    if (done && report[0] == 0x23) _storedWavelengths.Add(stored);
                    if (done && report[0] == 0x24) _storedWavelengths.Remove(stored);
                    Send(report[0], (byte)(done ? 1 : 0));
                    break;
                case 0x26:
                    var list = new List<byte> { (byte)_storedWavelengths.Count };
                    foreach (int w in _storedWavelengths) list.AddRange(new[] { (byte)(w >> 8), (byte)w });
                    list.AddRange(new byte[21 - list.Count]);
                    for (int part = 0; part < 3; part++) Send((byte)(0x26 + part), list.Skip(part * 7).Take(7).ToArray());
                    break;
                case 0x29:
                    _permanentPower = arg == 1;
                    Send(0x29, arg);
                    break;
                case 0x40:
                    _threshold = (report[1] == 0 ? 1 : -1) * (report[2] + report[3] / 100.0);
                    SendThreshold();
                    break;
                case 0x41:
                    SendThreshold();
                    break;
                case 0x42:
                    _refMode = arg == 1;
                    Send(0x42);
                    break;
                case 0x43:
                    _reference = InputPowerDBm;
                    Send(0x43);
                    break;
                case 0x70:
                    Send(0x71, 1, 6);
                    break;
                case 0x72:
                    Send(0x72, MP60);
                    break;
                case 0x73:
                    Send(0x73, (byte)(_permanentPower ? 100 : 85));
                    break;
                case 0x80:
                    Send(0x80, _serialNumber);
                    break;
                case 0x81:
                    _challenge = new byte[4];
                    _random.NextBytes(_challenge);
                    Send(0x81, _challenge);
                    break;
                case 0x82:
                    IsUnlocked = _challenge != null && report.Skip(1).Take(7).SequenceEqual(ExpectedUnlock());
                    _challenge = null;
                    Send(0x82, (byte)(IsUnlocked ? 1 : 0));
                    break;
                case 0x84:
                    Send(0x84, (byte)_storedValues.Count);
                    break;
                case 0x85:
                    _storedValues.Clear();
                    Send(0x85);
                    break;
                case 0x86:
                    if (arg < _storedValues.Count) Send(0x86, _storedValues[arg]);
                    break;
            }
        }

        /// <summary>
        /// The answer to the challenge: the challenge bytes (taken round from the last) XOR the serial number bytes,
        /// with the first and last bytes swapped.
        /// </summary>
        private byte[] ExpectedUnlock()
        {
            var answer = new byte[7];
            for (int i = 0; i < 7; i++) answer[i] = (byte)(_challenge[(7 - i) % 4] ^ _serialNumber[6 - i]);
            byte first = answer[0];
            answer[0] = answer[6];
            answer[6] = first;
            return answer;
        }

        /// <summary>
        /// A reading in two reports: 0x11 sign, temperature (whole, tenths), |dBm| as whole, hundredths, ten-thousandths,
        /// frequency / 10; then 0x12 resistor, wavelength (big-endian), threshold exceeded, auto wavelength, reference mode.
        /// </summary>
        private void SendReading()
        {
            double reading = InputPowerDBm + (_random.NextDouble() - 0.5) / 10 - (_refMode ? _reference : 0);
            int tenThousandths = (int)Math.Round(Math.Abs(reading) * 10000);
            Send(0x11, (byte)(reading < 0 ? 1 : 0), 25, 3, (byte)(tenThousandths / 10000), (byte)(tenThousandths / 100 % 100), (byte)(tenThousandths % 100), 0);
            Send(0x12, 1, (byte)(_wavelength >> 8), (byte)_wavelength, (byte)(reading > _threshold ? 1 : 0), (byte)(_autoWavelength ? 1 : 0), (byte)(_refMode ? 1 : 0));
        }

        private void SendThreshold()
        {
            int hundredths = (int)Math.Round(Math.Abs(_threshold) * 100);
            Send(0x41, (byte)(_threshold < 0 ? 1 : 0), (byte)(hundredths / 100), (byte)(hundredths % 100));
        }

        private void Send(byte code, params byte[] data)
        {
            var report = new byte[ReportSize];
            report[0] = code;
            Array.Copy(data, 0, report, 1, Math.Min(data.Length, ReportSize - 1));
            Output(report);
        }

        private static int ReadInt16(byte[] report, int index)
        {
            return report.Length > index + 1 ? (report[index] << 8) | report[index + 1] : 0;
        }
    }
}
