/*
 * Keeps a collection of microscope objects in step with a lower-level discovery of microscope
 * device interfaces, keyed by connection path ID. The constructor adds the interfaces already
 * available, then subscribes to arrival and removal events so later changes go through the same
 * add and remove paths. Adding builds an SCFMicroscope with fixed options chosen by interface type
 * and stores it only if the interface reports connected. Removing drops the stored microscope and
 * then disposes it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.DotNetCommons;

using EVTARA.FIT.Devices;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    public class MicroscopeDeviceDiscovery : DiscoveryBase<MicroscopeBase, object>, IMicroscopeDeviceDiscovery
    {
        private IDiscovery<IMicroscopeDevInterface> _devInterfaceDisco2;
        /// <summary>
        /// The key selector makes ConnectionPathID the identity of each stored microscope, and
        /// AddDeviceImpl and RemoveDeviceImpl look up Items by the same ID.
        /// </summary>
        public MicroscopeDeviceDiscovery(IDiscovery<IMicroscopeDevInterface> devInterfaceDisco2) : base(m => m.ConnectionPathID)
        {
            _devInterfaceDisco2 = devInterfaceDisco2;

            // Interfaces that already exist are processed before the event subscriptions, and
            // AddDeviceImpl skips IDs already stored, so a repeated arrival for a known ID adds
            // nothing.
            foreach (var item in _devInterfaceDisco2.GetAvailableItems())
                AddDeviceImpl(item);

            _devInterfaceDisco2.ItemArrived += devInterfaceDisco2_ItemArrived;
            _devInterfaceDisco2.ItemRemoved += devInterfaceDisco2_ItemRemoved;            
        }

        private void devInterfaceDisco_ItemArrived(object sender, DiscoveryEventArgs<IMicroscopeDevInterface> e)
        {
            AddDeviceImpl(e.Item);
        }
        private void devInterfaceDisco_ItemRemoved(object sender, DiscoveryEventArgs<IMicroscopeDevInterface> e)
        {
            RemoveDeviceImpl(e.Item);
        }

        private void devInterfaceDisco2_ItemArrived(object sender, IMicroscopeDevInterface e)
        {
            AddDeviceImpl(e);
        }
        private void devInterfaceDisco2_ItemRemoved(object sender, IMicroscopeDevInterface e)
        {
            RemoveDeviceImpl(e);
        }

        private MicroscopeBase CreateDeviceFromInterface(IMicroscopeDevInterface devInterface)
        {
            MicroscopeBase dev = null;
            SCFMicroscopeOptions scfmicroscopeOptions = new SCFMicroscopeOptions(true, ImageContrast.BOTH, LiveVideoParameters.LARGE, true, true);
            scfmicroscopeOptions.UsePInvokeHoleFinder = false;
            scfmicroscopeOptions.DeviceAutoCenter = true;
            scfmicroscopeOptions.EnhanceUSBContrast = ImageContrast.BOTH;
            scfmicroscopeOptions.PerformInspectionOnDevice = true;
            if (devInterface is OrcaBTMDevInterface)
            {
                var devType = ((OrcaBTMDevInterface)devInterface).DeviceType;
                if (devType == OrcaDeviceType.FiberBTM || devType == OrcaDeviceType.FiberBTM2)
                {
                    scfmicroscopeOptions.DeviceAutoCenter = true;
                    scfmicroscopeOptions.EnhanceUSBContrast = ImageContrast.BOTH;
                    scfmicroscopeOptions.PerformInspectionOnDevice = true;
                }
            }
            // Dolphin and Orca PCM interfaces are passed as SCFDeviceInterfaceBase, while Orca BTM
            // uses its own type; any other interface type leaves dev null, so the exception below
            // propagates to the constructor or event handler that called AddDeviceImpl.
            if (devInterface is DolphinDevInterface || devInterface is OrcaPCMDevInterface)
                dev = new SCFMicroscope(MiscUtils.Cast<SCFDeviceInterfaceBase>(devInterface), scfmicroscopeOptions);

            if (devInterface is OrcaBTMDevInterface)
                dev = new SCFMicroscope(MiscUtils.Cast<OrcaBTMDevInterface>(devInterface), scfmicroscopeOptions);

            if (dev == null) throw new Exception("Could not find an appropriate MicroscopeBase implementation for the given IMicroscopeDevInterface.");

            return dev;
        }

        private void AddDeviceImpl(IMicroscopeDevInterface devInt)
        {
            if (!Items.ContainsKey(devInt.ConnectionPathID))
            {
                var dev = CreateDeviceFromInterface(devInt);
                // A disconnected interface is not stored, so a later arrival with the same ID is
                // tried again.
                if (devInt.IsConnected)
                    AddItem(dev);
            }
        }
        private void RemoveDeviceImpl(IMicroscopeDevInterface devInt)
        {
            // An unknown ID is ignored, so a second removal of the same interface does nothing.
            if (Items.ContainsKey(devInt.ConnectionPathID))
            {
                MicroscopeBase dev = Items[devInt.ConnectionPathID];
                RemoveItem(dev);

                if (dev != null)
                    ((IDisposable)dev).Dispose();
            }
        }
    }
}
