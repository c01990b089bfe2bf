/*
 * Provides string constants used as message-type keys, each equal to its field name except
 * SelectedTip. When the type is first used, the static constructor collects every public static
 * string field by reflection into the read-only AllMessageTypes list. Adding a constant here
 * therefore adds it to that list with no other change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.USBPowerMeter
{
    public static class OPMMessageTypes
    {
        public const string FirmwareVersion      = "FirmwareVersion";
        public const string SetAutoWaveMode      = "SetAutoWaveMode";
        public const string SetPermMode          = "SetPermMode";
        public const string DeviceType           = "DeviceType";
        public const string SerialNumber         = "SerialNumber";
        public const string BluetoothStatus      = "BluetoothStatus";
        public const string BluetoothEnableModule = "BluetoothEnableModule";
        public const string ProductInfo          = "ProductInfo";
        public const string ManufacturingDate    = "ManufacturingDate";
        public const string BluetoothName        = "BluetoothName";
        public const string UnlockChallenge      = "UnlockChallenge";
        public const string Unlock               = "Unlock";
        public const string Wavelength           = "Wavelength";
        public const string StoredWavelengths    = "StoredWavelengths";
        public const string StoredTips           = "StoredTips";
        public const string BTModuleInfo           = "BTModuleInfo";
        public const string AddTip1               = "AddTip1";
        public const string AddTip2  = "AddTip2";   
        public const string AddTip3 = "AddTip3";		
		public const string DeleteTips        = "DeleteTips";
        public const string IsAutoWavelength     = "IsAutoWavelength";
		public const string IsRefMode            = "IsRefMode";
        public const string Threshold            = "Threshold";
        public const string ReadingValues        = "ReadingValues";
        public const string AddStoredWavelength  = "AddStoredWavelength";
        public const string DelStoredWavelength  = "DelStoredWavelength";
        public const string SetLowLimit          = "SetLowLimit";
        public const string GetLowLimit          = "GetLowLimit";
        public const string SetWaveRef           = "SetWaveRef";
        public const string GetWaveRef           = "GetWaveRef";
        public const string SetReference         = "SetReference";
        public const string PowerChekScreenCalComplete = "PowerChekScreenCalComplete";
        public const string ButtonPress   = "ButtonPress";
        public const string ButtonRelease = "ButtonRelease";
		public const string CalMessageReceived = "CalMessageReceived";
		public const string StoredValueCount = "StoredValueCount";
		public const string RequestStoredValue = "RequestStoredValue";
		public const string StoredValueReceived = "StoredValueReceived";        
        public const string ClearStoredValues = "ClearStoredValues";
        public const string BootDevice = "BootDevice";
		public const string PowerChekScreenCal = "PowerChekScreenCal";
		public const string NumWavelengths = "NumWavelengths"; 		
		public const string UpdateWavelengthParameter = "UpdateWavelengthParameter";
		public const string EchoUpdateWavelengthComplete = "EchoUpdateWavelengthComplete";
		public const string AdHocCommand = "AdHocCommand";
		public const string SendUpperCalCommand = "SendUpperCalCommand";
		public const string SendCalCommand = "SendCalCommand";
		public const string SendWaveCalCommand = "SendWaveCalCommand";
        public const string SendWaveCalComplete = "SendWaveCalComplete";
		public const string SendUpperCalComplete = "SendUpperCalComplete";
        public const string CalibrationValues = "CalibrationValues";
        public const string DevicePowerLevel = "DevicePowerLevel";
        public const string Echo = "Echo";
		public const string SetPowerUnits = "SetPowerUnits";
        public const string FreezeReadings = "FreezeReadings";
        public const string UnfreezeReadings = "UnfreezeReadings";
        public const string FrozenReadings = "FrozenReadings";
        public const string ValueStored = "ValueStored";
        public const string ValueDeleted = "ValueDeleted";
        /// <summary>
        /// The value differs from the field name, so code that compares against the text must use
        /// "SelectedTipIndex".
        /// </summary>
        public const string SelectedTip = "SelectedTipIndex";
		public const string Reset = "Reset";
      
        /// <summary>
        /// Filled once by the static constructor and never changed afterwards; the list it wraps is
        /// local to that constructor.
        /// </summary>
        public static ReadOnlyCollection<string> AllMessageTypes { get; private set; }

        static OPMMessageTypes()
        {
            List<string> lst = new List<string>();

            // Constants are public static fields to reflection, so they are returned here. The
            // AllMessageTypes property is not, because its backing field is private. Reflection
            // does not guarantee field order, so callers should not rely on the list's order.
            FieldInfo[] sConsts = typeof(OPMMessageTypes).GetFields(BindingFlags.Static | BindingFlags.Public);

            // The type filter keeps only string fields. Any public static string field added
            // later, const or not, would also be collected.
            foreach (var fieldInfo in sConsts.Where(f => f.FieldType == typeof(string)))
            {
                // A null target is correct because the fields are static, and for constants
                // GetValue returns the literal value.
                string val = (string) fieldInfo.GetValue(null);
                lst.Add(val);
            }

            AllMessageTypes = new ReadOnlyCollection<string>(lst);
        }
    }
}
