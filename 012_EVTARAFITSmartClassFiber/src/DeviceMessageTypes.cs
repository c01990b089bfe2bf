namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
	/// Device message types.
	/// </summary>
	public class DeviceMessageTypes
    {
        // This message is sent 4 times per second while Camera is in use.
        public const byte VideoFrame = 0x56; //'V'

        // This message is sent as a response to makeStillImage.
        public const byte StillImage = 0x53; //'S'

        // This message is sent as a response to a Request Notification.
        public const byte Notification = 0x4e; //'N'

        // This message is sent as a response to a request for an inspection report.
        public const byte InspectionReport = 0x49; //'I'

        // This message is sent as a response to a request for a Feature Map.
        public const byte FeatureMap = 0x46; //'F'

        // This message is used as a response to requests to load or save text files to the SCF tip.
        public const byte TextMessage = 0x54; //'T'

        // This message is used to transfer files from the client to the SCF and from the SCF to the client. 
        public const byte FileMessage = 0x4c; //'L'

        // This command is a response to a Get Reading request.
        public const byte PowerMeterData = 0x50; //'P'

        // This command is sent as a response to request lcd_screen_frame message type, will provide a digital screen capture of the LCD display on the SCF.
        public const byte LCDScreenFrame = 0x58; //'X'

        public const ushort StillImage_Progress = 0x5053; //"PS";
        public const ushort InspectionReport_Progress = 0x5049; //"PI";
        public const ushort FeatureMap_Progress = 0x5046; //"PF";
        public const ushort FileMessage_Progress = 0x504C; //"PL";
    }
}
