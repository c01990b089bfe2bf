using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
#pragma warning disable 419
    /// <summary>
    /// Device property for getting ReadingValues measurements.
    /// </summary>
    internal class ReadingValuesProperty : ReadOnlyDeviceProperty<IReadingValues>
    {
        public event Action<IReadingValues> MessageReceived;
        private DeviceTypeProperty _deviceTypeProp;

        /// <summary>
        /// Constructs a ReadingValuesProperty.
        /// </summary>
        /// <param name="msgSender">Interface for sending message to the device adapter behind the scenes,</param>
        public ReadingValuesProperty(DeviceTypeProperty deviceTypeProp, ISendInterfaceMessage msgSender)
            : base("ReadingValues", "ReadingValues", msgSender)
        {
            _deviceTypeProp = deviceTypeProp;
        }

        /// <summary>
        /// First chance intercept that creates a new ReadingValues object from the received ReadingValues object by
        /// determining the ReadingValueType based on reading value and other properties.
        /// This is so that that information is available when used by the devices OPMViewModel, that uses the ReadingValues
        /// object on the otherside of the DeviceManager.
        /// </summary>
        protected override void FirstChanceHandler(ref InterfaceMessage msg)
        {
            if (msg != null && MiscUtils.TryToString(msg.MessageType) == "ReadingValues")
            {
                // make sure we're initialized
                if (!_deviceTypeProp.ValueInitialized)
                {
                    _deviceTypeProp.RequestValue();
                    // this will block until the return value is packaged up for the event queue
                    // process item is then handed back onto the auxillary input processing thread, while
                    // the event is invoked on the dispatch thread.
                    System.Threading.Thread.Sleep(200);
                    ThreadProcQueue.ProcessRemainingItems();
                }

                IReadingValues rv = new MyReadingValues(msg.Data as IReadingValues, _deviceTypeProp.Value);
                msg = new InterfaceMessage(msg.MessageType, rv);
                ValueInitialized = true;
            }
        }

        /// <summary>
        /// Last chance intercept to call the MessageReceived event.
        /// </summary>
        protected override void LastChanceHandler(ref InterfaceMessage msg)
        {
            if(MessageReceived != null)
            {
                MessageReceived(msg.Data as IReadingValues);
            }
        }

        /// <summary>
        /// A local class that implements IReadingValues by copying another IReadingValue main structure,
        /// and recomputing the ReadingMode for pre firmware v1.06.
        /// </summary>
        internal class MyReadingValues : IReadingValues
        {
            /// <summary>
            /// Copy ctor.
            /// </summary>
            public MyReadingValues(IReadingValues source, DeviceType deviceType)
            {
                Frequency = source.Frequency;
                IsAutoWavelength = source.IsAutoWavelength;
                IsRefMode = source.IsRefMode;
                IsWattsMode = source.IsWattsMode;
                IsThresholdExceeded = source.IsThresholdExceeded;
                Reading = source.Reading;
                ResistorValue = source.ResistorValue;
                Temperature = source.Temperature;
                Wavelength = source.Wavelength;
                ReadingType = ReadingValues.DetermineReadingType(this, deviceType);

                PropertyBag bag = new PropertyBag();
                bag.CopyFrom(source.AuxInfo);
                AuxInfo = bag;
            }

            public int Frequency { get; private set; }
            public bool IsAutoWavelength { get; private set; }
            public bool IsRefMode { get; private set; }
            public bool IsWattsMode { get; private set; }
            public bool IsThresholdExceeded { get; private set; }
            public double Reading { get; private set; }
            public ReadingValueType ReadingType { get; private set; }
            public double ResistorValue { get; private set; }
            public double Temperature { get; private set; }
            public int Wavelength { get; private set; }
            public IPropertyBag AuxInfo { get; private set; }
        }
    }

    /// <summary>
    /// A DeviceEvent that implements the behavior where we determine ReadingValueType before giving the value to
    /// OPMViewModel.
    /// </summary>
    internal class ValueStoredEvent : DeviceEvent<IReadingValues>
    {
        private DeviceTypeProperty _deviceTypeProp;

        public ValueStoredEvent(DeviceTypeProperty deviceTypeProp)
            : base("ValueStored")
        {
            _deviceTypeProp = deviceTypeProp;
        }

        public override void OnInputMessage(InterfaceMessage msg)
        {
            if (msg != null && MiscUtils.TryToString(msg.MessageType) == "ValueStored")
            {
                // make sure we're initialized
                if (!_deviceTypeProp.ValueInitialized)
                {
                    _deviceTypeProp.RequestValue();
                    // this will block until the return value is packaged up for the event queue
                    // process item is then handed back onto the auxillary input processing thread, while
                    // the event is invoked on the dispatch thread.
                    System.Threading.Thread.Sleep(200);
                    ThreadProcQueue.ProcessRemainingItems();
                }

                IReadingValues rv = new ReadingValuesProperty.MyReadingValues(msg.Data as IReadingValues, _deviceTypeProp.Value);
                msg = new InterfaceMessage(msg.MessageType, rv);
            }

            base.OnInputMessage(msg);
        }
    }

    /// <summary>
    /// A DeviceProperty that uses the same interface and underlying input message as ReadingValuesProperty, but uses "FrozenReadings" as the message id and
    /// event name.
    /// </summary>
    internal class FrozenReadingsProperty : ReadOnlyDeviceProperty<IReadingValues>
    {
        private DeviceTypeProperty _deviceTypeProp;

        public FrozenReadingsProperty(DeviceTypeProperty deviceTypeProp, ISendInterfaceMessage msgSender)
            : base("FrozenReadings", "FrozenReadings", msgSender)
        {
            _deviceTypeProp = deviceTypeProp;
        }

        public override void OnInputMessage(InterfaceMessage msg)
        {
            if (msg != null && MiscUtils.TryToString(msg.MessageType) == "FrozenReadings")
            {
                // make sure we're initialized
                if (!_deviceTypeProp.ValueInitialized)
                {
                    _deviceTypeProp.RequestValue();
                    // this will block until the return value is packaged up for the event queue
                    // process item is then handed back onto the auxillary input processing thread, while
                    // the event is invoked on the dispatch thread.
                    System.Threading.Thread.Sleep(200);
                    ThreadProcQueue.ProcessRemainingItems();
                }

                if (msg.Data != null)
                {
                    IReadingValues rv = new ReadingValuesProperty.MyReadingValues(msg.Data as IReadingValues, _deviceTypeProp.Value);
                    msg = new InterfaceMessage(msg.MessageType, rv);
                }
            }

            base.OnInputMessage(msg);
        }
    }

    internal class StoredReadingFunction : DeviceFunction<IReadingValues, byte>
    {
        private DeviceTypeProperty _deviceTypeProp;

        public StoredReadingFunction(DeviceTypeProperty deviceTypeProp, ISendInterfaceMessage msgSender)
            : base ("RequestStoredValue", msgSender)
        {
            _deviceTypeProp = deviceTypeProp;
        }

        public override void OnInputMessage(InterfaceMessage msg)
        {
            if (msg != null && MiscUtils.TryToString(msg.MessageType) == "RequestStoredValue")
            {
                // make sure we're initialized
                if (!_deviceTypeProp.ValueInitialized)
                {
                    _deviceTypeProp.RequestValue();
                    // this will block until the return value is packaged up for the event queue
                    // process item is then handed back onto the auxillary input processing thread, while
                    // the event is invoked on the dispatch thread.
                    System.Threading.Thread.Sleep(200);
                    ThreadProcQueue.ProcessRemainingItems();
                }

                if (msg.Data != null)
                {
                    IReadingValues rv = new ReadingValuesProperty.MyReadingValues(msg.Data as IReadingValues, _deviceTypeProp.Value);
                    msg = new InterfaceMessage(msg.MessageType, rv);
                }
            }

            base.OnInputMessage(msg);
        }
    }

#pragma warning restore 419

    internal class RefModeProperty : DeviceProperty<bool>
    {
        public RefModeProperty(ReadingValuesProperty readingValuesProp, ISendInterfaceMessage msgSender)
            : base("IsRefMode", "IsRefMode", msgSender)
        {
            readingValuesProp.MessageReceived += readingValuesProp_MessageReceived;
        }

        private void readingValuesProp_MessageReceived(IReadingValues readings)
        {
            bool refMode = readings.IsRefMode;
            _returnedValue = refMode;
            ValueInitialized = true;

            if (refMode != _oldValue)
            {
                Devices.PropertyChangedEventArgs<bool> args = new Devices.PropertyChangedEventArgs<bool>(Name, _oldValue, refMode);
                foreach (Delegate handler in _propertyChangedHandlers)
                {
                    handler.DynamicInvoke(new object[] { this, args });
                }
            }
            _oldValue = refMode;
        }
    }
}
