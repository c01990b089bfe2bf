namespace EVTARA.FIT.Devices
{
    // Do not need to know about disposal or device reacquisition
    public interface IDeviceOwner
    {
        // Asks the device owner to bring the device online, e.g. a controller object bringing the respective view
        // model object online.  This is necessary because the initial connection to the device is different
        // than resurrecting said connection.
        void RequestActivate(object optionalData);
    }
}
