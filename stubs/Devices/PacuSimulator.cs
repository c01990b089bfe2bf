// Stand-in for the Pacu Wi-Fi adapter (FBPP wireless adapter): answers the SCF protocol the way 012_EVTARAFITSmartClassFiber's
// PacuDeviceHost speaks it, with what is plugged into its USB ports.
namespace EVTARA.FIT.Stubs.Devices
{
    using System;

    /// <summary>
    /// A simulated Pacu (SCFDeviceSimulator: the SCF protocol, settings and unlock): its identity (MOD, SNO, VER, LABEL,
    /// HW_ASM, HW_VER), what is plugged into its two USB ports (USBSTATUS: each port's device by its hardware ID, as PortA and
    /// PortB say, or NONE; a device's bytes are served over TCP apart, on port 5004 for A and 5005 for B), its battery
    /// (BATTERY LEVEL, VOLTS, CHARGESTATE, HEALTH, computed from the cell's voltage and whether it is on external power)
    /// and when it turns itself off (TIMEOUT 0 AUTOOFF on battery, TIMEOUT 1 AUTOOFF on power: NEVER, 1MIN, 5MIN, 10MIN, 30MIN).
    /// Its licences are not activated.
    /// </summary>
    public class PacuSimulator : SCFDeviceSimulator
    {
        private static readonly string[] AutoOffTimes = { "NEVER", "1MIN", "5MIN", "10MIN", "30MIN" };

        private static readonly string[] Defaults =
        {
            "MOD=Pacu", "VER=1.2.310.1870", "HW_ASM=2", "HW_VER=3", "USP=FS", "TIMEOUT 0 AUTOOFF=10MIN", "TIMEOUT 1 AUTOOFF=NEVER"
        };

        /// <param name="serialNumber">The serial number (hexadecimal digits: the unlock key is made from it).</param>
        /// <param name="batteryVolts">The voltage of its cell.</param>
        /// <param name="externalPower">True when it runs on its charger rather than its battery.</param>
        public PacuSimulator(string serialNumber = "7A0452", double batteryVolts = 3.95, bool externalPower = false)
        {
            foreach (string entry in Defaults) Set(entry);
            Settings["SNO"] = serialNumber;
            Settings["LABEL"] = "FBPP-WIFI-" + serialNumber;
            BatteryVolts = batteryVolts;
            ExternalPower = externalPower;
        }

        /// <summary>The hardware ID of the device in USB port A (e.g. VID_03EB&amp;PID_2013), or NONE.</summary>
        public string PortA { get; set; } = "NONE";

        /// <summary>The hardware ID of the device in USB port B, or NONE.</summary>
        public string PortB { get; set; } = "NONE";

        private double BatteryVolts { get; set; }

        private bool ExternalPower { get; set; }

        protected override int KeyLength(string cmd)
        {
            return cmd == "TIMEOUT" ? 3 : base.KeyLength(cmd);
        }

        protected override bool Execute(string cmd, string arg, string[] args, string line)
        {
            switch (cmd)
            {
                case "USBSTATUS":
                    Reply("USBSTATUS = " + PortA + " " + PortB);
                    return true;
                case "BATTERY":
                    if (!AnswerBattery(arg, BatteryVolts, ExternalPower))
                        Reply("??" + line + "??");
                    return true;
                case "TIMEOUT":
                    if (args.Length < 4 || Array.IndexOf(AutoOffTimes, args[3].ToUpperInvariant()) >= 0) return false;
                    Reply("??" + line + "??");
                    return true;
            }
            return false;
        }
    }
}
