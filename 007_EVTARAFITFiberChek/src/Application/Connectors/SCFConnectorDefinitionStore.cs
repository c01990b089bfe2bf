/*
 * Adapts a BTMDeviceHost's connector storage to IConnectorDefinitionStore. GetConnectorDefinitions
 * lazily builds a cache keyed by UID from the device's connector map. CommitChanges writes saves
 * and deletes to the device, taking each connector's "SCFHandle" from the cached copy, and then
 * drops the cache so the next read reloads it from the device.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.SmartClassFiber;

#pragma warning disable 1591

namespace EVTARA.FIT.FiberChek.Application.Connectors
{
    public class SCFConnectorDefinitionStore : IConnectorDefinitionStore
    {
        private BTMDeviceHost _device;
        /// <summary>
        /// A null value means "not loaded"; the cache is rebuilt on the next read.
        /// </summary>
        private Dictionary<Guid, IConnectorDefinition> _connectors;

        public SCFConnectorDefinitionStore(BTMDeviceHost device)
        {
            _device = device;
        }

        public IEnumerable<IConnectorDefinition> GetConnectorDefinitions()
        {
            if (_connectors == null)
            {
                _connectors = new Dictionary<Guid, IConnectorDefinition>();

                var connMap = _device.LoadConnectorMap();
                // A null map leaves an empty cache, which stays cached until a commit changes
                // something.
                if (connMap != null)
                {
                    foreach (var handle in connMap.Values)
                    {
                        var scfConn = _device.GetConnector(handle);
                        if (scfConn != null)
                        {
                            var fcpConn = new ConnectorDefinition(scfConn);
                            // A repeated UID gets a copy with a fresh random UID, so the Add below
                            // cannot collide and neither entry is lost.
                            if (_connectors.ContainsKey(fcpConn.Metadata.UID))
                            {
                                fcpConn = new ConnectorDefinition(fcpConn, Guid.NewGuid(), 0);
                            }
                            _connectors.Add(fcpConn.Metadata.UID, fcpConn);
                        }
                    }
                }
            }
            // Returns the live Values view of the cache dictionary rather than a copy.
            return _connectors.Values;
        }

        public void CommitChanges(IEnumerable<IConnectorDefinition> savedConnectors, IEnumerable<IConnectorDefinition> deletedConnectors)
        {
            var changed = false;
            foreach (var conn in savedConnectors)
            {
                // We need the current state to determine if the handle already exists
                if (_connectors == null)
                {
                    GetConnectorDefinitions();
                }

                // A UID missing from the cache leaves handleFlash null, and that null is passed to
                // SaveConnector as-is.
                var oldConn = _connectors.Get(conn.Metadata.UID);
                string handleFlash = null;
                if (oldConn != null)
                {
                    handleFlash = oldConn.AuxInfo.Get("SCFHandle");
                }

                var scfConn = conn.ToSCFDefinition();
                _device.SaveConnector(scfConn, handleFlash);
                changed = true;
            }

            foreach (var conn in deletedConnectors)
            {
                // We need the current state to determine if the handle actuall exists
                if (_connectors == null)
                {
                    GetConnectorDefinitions();
                }

                var oldConn = _connectors.Get(conn.Metadata.UID);
                string handleFlash = null;
                if (oldConn != null)
                {
                    handleFlash = oldConn.AuxInfo.Get("SCFHandle");
                }
                // Connectors with no cached "SCFHandle" are skipped and do not count as a change.
                if (handleFlash != null)
                {
                    _device.DeleteConnector(handleFlash);
                    changed = true;
                }
            }
            // Any save or delete invalidates the cache, because handles and UIDs on the device may
            // now differ.
            if (changed)
            {
                _connectors = null; // Reload next time
            }
        }
    }
}
