using System;
#if __ANDROID__
using Android.Util;
#elif __IOS__
#endif
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.ObjectProxies;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;
#if __ANDROID__
using SmartClassFiber.Resources;
#elif __IOS__
using SmartClassFiber.Resources;
#endif

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFDeviceInfo : DeviceInfo, ISCFDeviceInfo
    {
        public SCFDeviceInfo()
        {
        }

        public SCFDeviceInfo(ISCFDeviceInfo other) : base(other)
        {
            DeviceType = other.DeviceType;
        }

        #region Implementation of ISCFDeviceInfo

        /// <summary>
        /// Extended type information
        /// </summary>
        public SCFDeviceType DeviceType { get; set; }

        #endregion
    }

    public class OrcaDevInterface : SCFDeviceInterfaceBase
    {
        /// <summary>
        /// Constructor dependent on commands to be sent as binary arrays.
        /// </summary>
        public OrcaDevInterface(ISCFBinaryMsgStream msgStream) : base(msgStream)
        {
        }

        /// <summary>
        /// Constructor independent of commands to be sent.
        /// </summary>
        public OrcaDevInterface(IMessageStream<byte[]> byteStream) : base(byteStream)
        {
        }
    }

    public class OrcaOPMDevInterface : OrcaDevInterface, IOPMDeviceInterface
    {
        /// <summary>
        /// Constructor dependent on commands to be sent as binary arrays.
        /// </summary>
        public OrcaOPMDevInterface(ISCFBinaryMsgStream msgStream) : base(msgStream)
        {
            ProcessVideoFrames = false;
        }

        /// <summary>
        /// Constructor independent of commands to be sent.
        /// </summary>
        public OrcaOPMDevInterface(IMessageStream<byte[]> byteStream) : base(byteStream)
        {
            ProcessVideoFrames = false;
        }

        #region Implementation of IOPMDeviceInterface

        public bool PerformUnlock => false;

        public bool IsORCA => true;

        public bool IsOLP87 => false;

        public event EventHandler Reconnected;

        #endregion
    }

    public class DolphinDevInterface : SCFDeviceInterfaceBase, IMicroscopeDevInterface
    {
        /// <summary>
        /// Constructor dependent on commands to be sent as binary arrays.
        /// </summary>
        public DolphinDevInterface(ISCFBinaryMsgStream msgStream) : base(msgStream)
        {
        }

        /// <summary>
        /// Constructor independent of commands to be sent.
        /// </summary>
        public DolphinDevInterface(IMessageStream<byte[]> byteStream) : base(byteStream)
        {
        }
    }

    public class OrcaPCMDevInterface : OrcaDevInterface, IMicroscopeDevInterface
    {
        /// <summary>
        /// Constructor dependent on commands to be sent as binary arrays.
        /// </summary>
        public OrcaPCMDevInterface(ISCFBinaryMsgStream msgStream) : base(msgStream)
        {
        }

        /// <summary>
        /// Constructor independent of commands to be sent.
        /// </summary>
        public OrcaPCMDevInterface(IMessageStream<byte[]> byteStream) : base(byteStream)
        {
        }
    }

    public class OrcaBTMDevInterface : OrcaDevInterface, IMicroscopeDevInterface
    {
        private OrcaDeviceType _deviceType;
        /// <summary>
        /// Constructor dependent on commands to be sent as binary arrays.
        /// </summary>
        public OrcaBTMDevInterface(ISCFBinaryMsgStream msgStream, OrcaDeviceType deviceType) : base(msgStream)
        {
            _deviceType = deviceType;
        }

        /// <summary>
        /// Constructor independent of commands to be sent.
        /// </summary>
        public OrcaBTMDevInterface(IMessageStream<byte[]> byteStream, OrcaDeviceType deviceType) : base(byteStream)
        {
            _deviceType = deviceType;
        }

        #region Implementation of IMicroscopeDevInterface

        public bool SupportsAutoFocus => 
            _deviceType == OrcaDeviceType.FVAi_2400 ||
            _deviceType == OrcaDeviceType.FVAi_2400_L ||
            _deviceType == OrcaDeviceType.FVAi_2200 ||
            _deviceType == OrcaDeviceType.FVAi_2080 ||
            _deviceType == OrcaDeviceType.FiberChek ||
            _deviceType == OrcaDeviceType.Sidewinder;

        public OrcaDeviceType DeviceType => _deviceType;

        #endregion
    }


    public class OrcaDevInterface2 : SCFDeviceInterfaceBase2
    {
        /// <summary>
        /// Constructor independent of commands to be sent.
        /// </summary>
        public OrcaDevInterface2(IMessageStream<byte[]> byteStream) : base(byteStream)
        {

        }
    }

    public class OrcaOPMDevInterface2 : OrcaDevInterface2, IOPMDeviceInterface
    {
        /// <summary>
        /// Constructor independent of commands to be sent.
        /// </summary>
        public OrcaOPMDevInterface2(IMessageStream<byte[]> byteStream) : base(byteStream)
        {
            ProcessVideoFrames = false;
        }

        #region Implementation of IOPMDeviceInterface

        public bool PerformUnlock => false;

        public bool IsORCA => true;

        public bool IsOLP87 => false;

        #endregion

        #region Implementation of IReconnectable

        public void Reconnect(IDeviceIOStream ioStream)
        {
        }

        public event EventHandler Reconnected;

        #endregion
    }

    public class DolphinDevInterface2 : SCFDeviceInterfaceBase2, IMicroscopeDevInterface2
    {
        /// <summary>
        /// Constructor independent of commands to be sent.
        /// </summary>
        public DolphinDevInterface2(IMessageStream<byte[]> byteStream) : base(byteStream)
        {

        }
    }

    public class OrcaPCMDevInterface2 : OrcaDevInterface2, IMicroscopeDevInterface2
    {
        /// <summary>
        /// Constructor independent of commands to be sent.
        /// </summary>
        public OrcaPCMDevInterface2(IMessageStream<byte[]> byteStream) : base(byteStream)
        {

        }
    }

    public class OrcaBTMDevInterface2 : OrcaDevInterface2, IMicroscopeDevInterface2
    {
        private OrcaDeviceType _deviceType;

        /// <summary>
        /// Constructor independent of commands to be sent.
        /// </summary>
        public OrcaBTMDevInterface2(IMessageStream<byte[]> byteStream, OrcaDeviceType deviceType) : base(byteStream)
        {
            _deviceType = deviceType;
        }

        #region Implementation of IMicroscopeDevInterface

        public bool SupportsAutoFocus => 
            _deviceType == OrcaDeviceType.FVAi_2400;

        public OrcaDeviceType DeviceType => _deviceType;

        #endregion

    }
}
