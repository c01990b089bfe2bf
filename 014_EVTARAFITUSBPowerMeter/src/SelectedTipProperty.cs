using EVTARA.FIT.Devices;
namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// Overriden to fix bug where PowerChek calls the NAK (selected tip ) to both set and get selected tip values.
    /// So we need to ensure that we return the properly set value and not the NAK'ed one.
    /// </summary>
    internal class SelectedTipProperty : DeviceProperty<int>
    {
        private int _userSetValue;

        public SelectedTipProperty(ISendInterfaceMessage msgSender)
            : base("SelectedTipIndex", "SelectedTipIndex", msgSender)
        {
        }

        public override void RequestSetValue(int value)
        {
            _userSetValue = value;
            base.RequestSetValue(value);
        }

        public override bool SetValue(WaitTimeOut timeOut, int value)
        {
            _userSetValue = value;
            return base.SetValue(timeOut, value);
        }

        protected override void FirstChanceHandler(ref InterfaceMessage msg)
        {
            if (msg.MessageType is string && (string)msg.MessageType == "SelectedTipIndex" && msg.Data != null && msg.Data is bool)
            {
                if ((bool)msg.Data)
                {
                    msg = new InterfaceMessage("SelectedTipIndex", _userSetValue);
                }
                else
                {
                    msg = new InterfaceMessage("SelectedTipIndex", _returnedValue);
                }
            }
        }
    }
}
