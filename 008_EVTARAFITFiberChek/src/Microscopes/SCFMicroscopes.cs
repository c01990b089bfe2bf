/*
 * Holds option and camera sensitivity types for microscopes, and looks up sensitivity values in an
 * XML table that is loaded once from the install directory. Both lookups run a series of XPath
 * queries over TableEntry elements, from the broadest match to the narrowest. Each recognized
 * child element is copied into a single SensitivityInfo, so values from later, more specific
 * entries overwrite earlier ones. The result is logged at debug level before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using log4net;
using EVTARA.FIT.FiberChek;
using System.Globalization;
using EVTARA.FIT.SmartClassFiber;
namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Options that are specific to SCFMicroscopeModel.
    /// </summary>
    public class SCFMicroscopeOptions
    {
        public bool PerformInspectionOnDevice { get; set; }

        public ImageContrast EnhanceUSBContrast { get; set; }

        public LiveVideoParameters FrameSize { get; set; }

        public bool DeviceAutoCenter { get; set; }

        public bool UsePInvokeHoleFinder { get; set; }

        public bool UseFibCompression { get; set; }

        /// <summary>
        /// UseFibCompression is not among the parameters, so it keeps its default of false unless
        /// it is set afterwards.
        /// </summary>
        public SCFMicroscopeOptions(bool performInspectionOnDevice, ImageContrast enhanceContrast, LiveVideoParameters frameSize, bool deviceAutoCenter, bool usePInvokeHoleFinder)
        {
            this.PerformInspectionOnDevice = performInspectionOnDevice;
            this.EnhanceUSBContrast = enhanceContrast;
            this.FrameSize = frameSize;
            this.DeviceAutoCenter = deviceAutoCenter;
            this.UsePInvokeHoleFinder = usePInvokeHoleFinder;
        }
    }

    public class SensitivityInfo
    {
        public double Brightness;
        public double Contrast;
        public double StillExposure;// Exposure of Still image from USB camera
        public double LiveExposure;// Exposure of Live image from USB camera
        public double Gain;// Gain Value of USB  camera
        public int NumberToAdd;//Number to add for multiple pics
        public SensitivityInfo(double brightness, double contrast, double stillExposure, double liveExposure, double gain, int numberToAdd)
        {
            Brightness = brightness;
            Contrast = contrast;
            StillExposure = stillExposure;
            LiveExposure = liveExposure;
            Gain = gain;
            NumberToAdd = numberToAdd;
        }
    }

    public static class SensitivityUtils
    {
        /// <summary>
        /// The parsed table is cached here and shared by both lookups; it stays null until
        /// GetSensitivityDoc first loads it.
        /// </summary>
        private static XmlDocument sensitivityDoc = null;
        private static ILog Logger = LogManager.GetLogger("SensitivityUtils");

        public static SensitivityInfo GetSensitivity(string aquisitionDevice, string sensor, string microscopeTypeName, string fiberType, string magnification)
        {
            sensitivityDoc = GetSensitivityDoc();
            // Every numeric setting starts at 0 and NumberToAdd starts at 1; these values remain
            // for any field that no matching entry supplies.
            SensitivityInfo sensitivity = new SensitivityInfo(0, 0, 0, 0, 0, 1);
            var xmlList = new List<XmlNodeList>();

            // For microscope names starting with FV, a shared entry whose Microscope attribute is
            // literally FV.* is queried first. XPath compares that value as plain text, not as a
            // pattern, and because it comes first, any more specific match overrides it.
            if (microscopeTypeName != null && microscopeTypeName.StartsWith("FV"))
                xmlList.Add( sensitivityDoc.SelectNodes(string.Format("/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}']", aquisitionDevice, @"FV.*", fiberType)) );
    
            // The next queries add Magnification and then Sensor to the criteria, and the lists
            // are applied in order, so a narrower entry wins. For example, if the
            // device/microscope/fiber entry sets Gain 2 and the entry with magnification sets Gain
            // 3, the result has Gain 3, while a Brightness given only by the broader entry stays.
            // A null microscope name is formatted as empty text.
            xmlList.Add(sensitivityDoc.SelectNodes(string.Format("/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}']", aquisitionDevice, microscopeTypeName, fiberType)));
            xmlList.Add(sensitivityDoc.SelectNodes(string.Format("/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='{3}']", aquisitionDevice, microscopeTypeName, fiberType, magnification)));
            xmlList.Add(sensitivityDoc.SelectNodes(string.Format("/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='{3}' and @Sensor='{4}']", aquisitionDevice, microscopeTypeName, fiberType, magnification,sensor)));


            // Empty lists are skipped, and several entries within one list are applied in document
            // order, so the last one wins.
            foreach( XmlNodeList nl in xmlList)
            {
                if (nl.Count > 0)
                {
                    foreach (XmlNode x in nl)
                    {
                        foreach (XmlNode child in x.ChildNodes)
                        {
                            switch (child.Name)
                            {
                                case "Brightness":
                                    // Parsing with the invariant culture makes the table read the
                                    // same on every system locale; for example, 0.75 always uses a
                                    // dot as the separator.
                                    sensitivity.Brightness = Convert.ToDouble(child.FirstChild.Value, CultureInfo.InvariantCulture);
                                    break;
                                case "Contrast":
                                    sensitivity.Contrast = Convert.ToDouble(child.FirstChild.Value, CultureInfo.InvariantCulture);
                                    break;
                                case "Exposure":
                                    // One Exposure element fills either the still or the live
                                    // value depending on its Display attribute; without that
                                    // attribute, or with any other value, it is ignored.
                                    if (child.Attributes["Display"] != null)
                                    {
                                        if (child.Attributes["Display"].Value == "Still")
                                        {
                                            sensitivity.StillExposure = Convert.ToDouble(child.FirstChild.Value, CultureInfo.InvariantCulture);
                                        }
                                       if (child.Attributes["Display"].Value == "Live")
                                        {
                                            sensitivity.LiveExposure = Convert.ToDouble(child.FirstChild.Value, CultureInfo.InvariantCulture);
                                        }
                                    }
                                    break;
                                case "Gain":
                                    sensitivity.Gain = Convert.ToDouble(child.FirstChild.Value, CultureInfo.InvariantCulture);
                                    break;

                                case "NumberToAdd":
                                    sensitivity.NumberToAdd = Convert.ToInt32(child.FirstChild.Value, CultureInfo.InvariantCulture);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }

            // Logs the criteria and the final values, including any defaults that nothing
            // overwrote.
            OutputParams(sensitivity, aquisitionDevice, sensor, microscopeTypeName, fiberType, magnification);


            return sensitivity;
        }



        /// <summary>
        /// Looks up only live exposure and gain for autofocus, always from USB2 entries with
        /// Magnification AutoFocus, so the other fields stay at their defaults. The microscope name
        /// must have at least two characters, because its first two are used as a family key; for
        /// example, FV400 gives FV.
        /// </summary>
        public static SensitivityInfo GetSensitivityForAutoFocus( string microscopeTypeName, string fiberTypeName, string sensor)
        {
            sensitivityDoc = GetSensitivityDoc();
            SensitivityInfo sensitivity = new SensitivityInfo(0, 0, 0, 0, 0, 1);
            var xmlList = new List<XmlNodeList>();
            int Cnt = 0;
            XmlNodeList nl = sensitivityDoc.SelectNodes(string.Format("/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='AutoFocus' and @Sensor='{3}']", "USB2", microscopeTypeName.Substring(0, 2), fiberTypeName, sensor));
            // Cnt totals the matches of the family query and the exact-name query, so the fallback
            // below runs only when neither of them found anything.
            Cnt += nl.Count;
            xmlList.Add(nl);
            nl = sensitivityDoc.SelectNodes(string.Format("/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='AutoFocus' and @Sensor='{3}']", "USB2", microscopeTypeName, fiberTypeName, sensor));
            Cnt += nl.Count;
            xmlList.Add(nl);
            // When no entry exists for the requested fiber type, the Simplex entries for the same
            // microscope are used instead, again applying the family entry first and the exact
            // name last.
            if (Cnt == 0)
            {
                xmlList.Add(sensitivityDoc.SelectNodes(string.Format("/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='AutoFocus' and @Sensor='{3}']", "USB2", microscopeTypeName.Substring(0, 2), FiberTypeUtils.GetName(FiberType.Simplex), sensor)));
                xmlList.Add(sensitivityDoc.SelectNodes(string.Format("/SensitivityTable/TableEntry[@AcquisitionDevice='{0}' and @Microscope='{1}' and @FiberKind='{2}' and @Magnification='AutoFocus' and @Sensor='{3}']", "USB2", microscopeTypeName, FiberTypeUtils.GetName(FiberType.Simplex), sensor)));
            }

            // Lists are not checked for emptiness here; iterating over an empty list simply does
            // nothing.
            foreach (XmlNodeList node in xmlList)
            {
                foreach (XmlNode x2 in node)
                {
                    foreach (XmlNode child in x2.ChildNodes)
                    {
                        switch (child.Name)
                        {
                            case "Exposure":
                                if (child.Attributes["Display"] != null && child.Attributes["Display"].Value == "Live")
                                {
                                    sensitivity.LiveExposure = Convert.ToDouble(child.FirstChild.Value, CultureInfo.InvariantCulture);
                                }
                                break;

                            case "Gain":
                                sensitivity.Gain = Convert.ToDouble(child.FirstChild.Value, CultureInfo.InvariantCulture);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // Magnification is logged as empty because the query fixes it to AutoFocus.
            OutputParams(sensitivity, "USB2", sensor, microscopeTypeName, fiberTypeName, string.Empty);

            return sensitivity;
        }

        /// <summary>
        /// Loads Sensitivity.xml from the install directory on first use and then returns the same
        /// cached document, so later calls do not pick up changes made to the file.
        /// </summary>
        private static XmlDocument GetSensitivityDoc()
        {
           if(sensitivityDoc==null)
           {
            // Read in all of our parameters
            sensitivityDoc = new XmlDocument();
            sensitivityDoc.Load(Path.Combine(FCProCore.App.InstallDirectory, "Sensitivity.xml"));
           }
            return sensitivityDoc;
        }

        /// <summary>
        /// Writes the criteria and every field of the result at debug level; a null result writes
        /// nothing.
        /// </summary>
        public static void OutputParams(SensitivityInfo sensitivity, string aquisitionDevice, string sensor, string microscopeTypeName, string fiberType, string magnification)
        {
            if (sensitivity != null)
            {
                Logger.Debug("=============Camera Sensitivity Parameters===========");
                Logger.Debug(string.Format("Criteria - AcquisitionDevice:[{0}] Sensor:[{1}] Microscope:[{2}] Fiber Type:[{3}] Magnification:[{4}]", aquisitionDevice, sensor, microscopeTypeName, fiberType, magnification));
                Logger.Debug(string.Format("Brightness = {0}", sensitivity.Brightness));
                Logger.Debug(string.Format("Contrast = {0}", sensitivity.Contrast));
                Logger.Debug(string.Format("Gain = {0}", sensitivity.Gain));
                Logger.Debug(string.Format("LiveExposure = {0}", sensitivity.LiveExposure));
                Logger.Debug(string.Format("NumberToAdd = {0}", sensitivity.NumberToAdd));
                Logger.Debug(string.Format("StillExposure = {0}", sensitivity.StillExposure));
                Logger.Debug("=====================================================");
            }
        }
    }
}
