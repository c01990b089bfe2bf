// Stand-in for the P5000i fiber inspection microscope: answers the SCF protocol the way 012_EVTARAFITSmartClassFiber speaks it.
namespace EVTARA.FIT.Stubs.Devices
{
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// A simulated P5000i (SCFDeviceSimulator: the SCF protocol, settings, unlock, uploads and firmware flash, licences,
    /// live 'V' frames, still 'S' frames and the inspection report 'I'), with the P5000i's settings and tip calibrations. Its licences (FCMOBILE, PASSFAIL, USBVIDEO) are not activated and no activation code is taken; only
    /// SetLicenceActivated (for tests) changes that.
    /// </summary>
    public class P5000iSimulator : SCFDeviceSimulator
    {
        private static readonly string[] Defaults =
        {
            "MOD=P5000i", "VER=1.6.1200.2300", "LABEL=FBP-P5000i", "HW_ASM=1", "HW_VER=1", "VID=OFF", "MAG=LOW",
            "LOWMAGEXPLIVE=5.0", "HIGHMAGEXPLIVE=5.0", "LOWMAGEXPSTILL=5.0", "HIGHMAGEXPSTILL=5.0", "FIBERTRACKING=OFF",
            "CENTERTRACKING=0", "USBVIDEOSIZE=STD", "FORCEUSBFS=OFF", "ENHANCEUSBCONTRAST=OFF", "NTSCUMPERPIXEL=0.50",
            "NTSCCLADDINGDIAM=125.00", "NTSCFIBERKIND=SM", "USP=HS", "FINDCENTERONCAPTURE=ON", "SENDFOCUS=ON",
            "STILLIMAGEMAG=BOTH", "CAPTUREBUTTONMODE=CAPTURE", "USBCONNECTMODE=FULL", "PNX=0", "PNY=0",
            "CLADDINGDIAM=125.00", "COREDIAM=9.000", "FIBERKIND=SM", "INSPECTOUTSIDEZONES=OFF", "GREENTHRESHOLD=60",
            "YELLOWTHRESHOLD=40", "USBAPP=PCM", "EXP0SHUTTER=12", "EXP1000SHUTTER=1000", "SEL=0", "MAXEPOXYRINGGAP=inf",
            "MAXCORESATURATION=inf", "CLADDINGDIRTSENSITIVITY=10", "CLADDINGCHIPSENSITIVITY=10", "FERRULEDIRTSENSITIVITY=10",
            "SCRATCHSENSITIVITY=10", "FINDSCRATCHES=OFF", "FINDDARKSCRATCHES=OFF", "MAXIMUMSCRATCHES=0",
            "ADVANCEDFOCUS=OFF", "USBENUM COUNT=0", "USBENUM HSFAILURE=0", "USBENUM TIMEOUT=5000"
        };

        private static readonly string[] CalibrationDefaults =
        {
            "ACTIVE=ON", "UMPERPIXEL={0}", "LOWMAGEXPLIVE=5.0", "HIGHMAGEXPLIVE=5.0", "LOWMAGEXPSTILL=5.0",
            "HIGHMAGEXPSTILL=5.0", "FIBERKINDS=3", "MINFOCUS=0", "NOMINALFOCUS=0", "AUTOSIZECAL=OFF", "TIPAFOFFSET=0"
        };

        /// <param name="imagePath">The end face the camera sees (PNG); null takes fiber_endface.png beside this assembly.</param>
        /// <param name="serialNumber">The serial number (hexadecimal digits: the unlock key is made from it).</param>
        /// <param name="micronsPerPixel">The scale of the image at low magnification.</param>
        public P5000iSimulator(string imagePath = null, string serialNumber = "512345", double micronsPerPixel = 1.25)
        {
            imagePath = imagePath ?? Path.Combine(Path.GetDirectoryName(typeof(P5000iSimulator).Assembly.Location), "fiber_endface.png");
            Image = new EndfaceImage(imagePath, micronsPerPixel);

            foreach (string entry in Defaults) Set(entry);
            Settings["SNO"] = serialNumber;
            Settings["UMPERPIXEL"] = Format(micronsPerPixel);
            Settings["CENTER"] = Format(Image.CenterX) + "," + Format(Image.CenterY);
            string[] tips = { "\"FBPT-U25M\"", "\"FBPT-U12M\"" };
            for (int slot = 0; slot < tips.Length; slot++)
            {
                foreach (string entry in CalibrationDefaults) Set("CAL " + slot + " " + string.Format(CultureInfo.InvariantCulture, entry, micronsPerPixel));
                Set("CAL " + slot + " NAME=" + tips[slot]);
                Set("CAL " + slot + " SORTINDEX=" + slot);
            }
        }

        /// <summary>
        /// Puts another end face (PNG, at the same scale) under the camera: frames and tests show it from now on.
        /// </summary>
        public void ShowEndface(string imagePath)
        {
            lock (SyncRoot)
            {
                Image = new EndfaceImage(imagePath, Image.MicronsPerPixel);
                Settings["CENTER"] = Format(Image.CenterX) + "," + Format(Image.CenterY);
            }
        }

        protected override bool Execute(string cmd, string arg, string[] args, string line)
        {
            return false;
        }
    }
}
