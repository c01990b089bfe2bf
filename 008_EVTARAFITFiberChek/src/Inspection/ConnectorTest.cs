/*
 * Builds a connector-level test result from per-fiber data and hands out each fiber's inspection
 * on request. The first constructor takes fiber images and works out each cell state from them.
 * The other two start from an InspectionResultCollection and leave fiber slots empty. They take
 * cell states either from the collection's stored "FiberStates" list or from the microscope's last
 * connector run. GetFiber fills an empty slot from the collection, then from the device, and
 * caches what it finds. IsFiberLoaded treats cells that are not viewable as already loaded, so
 * they are never fetched.
 */
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Microscopes;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Inspection
{
    public class ConnectorTest : IConnectorTest
    {
        /// <summary>
        /// Value returned by FiberCount: the input list size, the collection size, or the connector
        /// definition's fiber count, depending on the constructor.
        /// </summary>
        private int _fiberCount;
        /// <summary>
        /// Per-fiber slots indexed like FiberStates; a null slot in a viewable cell means the fiber
        /// has not been loaded yet.
        /// </summary>
        private IList<IFiberImage> _fibers;
        /// <summary>
        /// Source for loading on demand; it stays null when built from fiber images, so GetFiber
        /// then only returns what was passed in.
        /// </summary>
        private InspectionResultCollection _resultCollection;
        /// <summary>
        /// Last fallback in GetFiber; only the constructor that receives a device sets it.
        /// </summary>
        private SCFMicroscope _device;

        public ConnectorTest(IList<IFiberImage> fibers, IConnectorDefinition connDef)
        {
            this._fibers = new List<IFiberImage>(fibers);
            this._fiberCount = fibers.Count;
            // A fiber whose PassFailResult is null does not fail the connector, because comparing
            // a null bool? with false yields false.
            if (fibers.Any(f => f != null && f.PassFailResult == false))
            {
                this.PassFailResult = false;
            }
            else
            {
                this.PassFailResult = true;
            }
            this.ConnectorDefinition = connDef;
            List<RibbonConnectorCellState> states = new List<RibbonConnectorCellState>();
            foreach (IFiberImage f in fibers)
            {
                // Null entries stay NotFound. Inspections with no verdict become Error, otherwise
                // Pass or Fail. Images that are not inspections become Captured.
                RibbonConnectorCellState state = RibbonConnectorCellState.NotFound;
                if (f != null)
                {
                    if (f is IFiberInspection)
                    {
                        IFiberInspection test = (IFiberInspection)f;
                        if (!test.PassFailResult.HasValue)
                        {
                            state = RibbonConnectorCellState.Error;
                        }
                        else
                        {
                            state = test.PassFailResult.Value ? RibbonConnectorCellState.Pass : RibbonConnectorCellState.Fail;
                        }
                    }
                    else
                    {
                        state = RibbonConnectorCellState.Captured;
                    }
                }
                states.Add(state);
            }
            this.FiberStates = new ReadOnlyCollection<RibbonConnectorCellState>(states);
        }

        public ConnectorTest(InspectionResultCollection results, IConnectorDefinition connDef)
        {
            this._fiberCount = results.Count;
            this._resultCollection = results;
            this._fibers = new List<IFiberImage>(this._fiberCount);
            this.ConnectorDefinition = connDef;
            // Cell states are stored as integers, one per index from 0 to Count-1, and cast back
            // to the enum.
            EVTARA.FIT.SST.IPropertyList states = results.AuxInfo.GetPropertyList("FiberStates");
            List<RibbonConnectorCellState> cellStates = new List<RibbonConnectorCellState>();
            this.PassFailResult = true;
            for (int i = 0; i < this._fiberCount; i++)
            {
                // Every slot starts empty so GetFiber loads it from the collection on first
                // access.
                this._fibers.Add(null);
                RibbonConnectorCellState state = (RibbonConnectorCellState)states.GetInt(i);
                cellStates.Add(state);
                if (state == RibbonConnectorCellState.Fail)
                {
                    this.PassFailResult = false;
                }
            }
            this.FiberStates = new ReadOnlyCollection<RibbonConnectorCellState>(cellStates);
        }

        public ConnectorTest(InspectionResultCollection results, IConnectorDefinition connDef, CombinedInspectionResult firstResult, SCFMicroscope device)
        {
            this._fiberCount = connDef.Fibers.Count;
            this._resultCollection = results;
            this._fibers = new List<IFiberImage>(this._fiberCount);
            this._device = device;
            this.ConnectorDefinition = connDef;
            // The slot list gets one entry per element of this array.
            RibbonConnectorCellState[] states = device.GetLastConnectorFiberStates();
            List<RibbonConnectorCellState> cellStates = new List<RibbonConnectorCellState>();
            this.PassFailResult = true;
            for (int i = 0; i < states.Length; i++)
            {
                this._fibers.Add(null);
                cellStates.Add(states[i]);
                if (states[i] == RibbonConnectorCellState.Fail)
                {
                    this.PassFailResult = false;
                }
            }
            this.FiberStates = new ReadOnlyCollection<RibbonConnectorCellState>(cellStates);

            //The first viewable fiber may not always be at the first index
            int findex = 0;
            // If no cell is viewable, findex stays 0 and the first result goes into slot 0.
            for (int seek = 0; seek < cellStates.Count; seek++)
            {
                if (cellStates[seek].IsViewable())
                {
                    findex = seek;
                    break;
                }
            }
            // Storing the first result in both places lets later lookups by index find it without
            // asking the device.
            this._fibers[findex] = new FiberInspection(firstResult);
            this._resultCollection.Set(findex, firstResult);
        }

        #region IMeasurementResult implementation
        /// <summary>
        /// Maps the measurement label onto ConnectorID, so setting either changes both.
        /// </summary>
        public string Label
        {
            get
            {
                return this.ConnectorID;
            }
            set
            {
                this.ConnectorID = value;
            }
        }
        #endregion

        #region IConnectorTest implementation

        public string ConnectorID { get; set; }

        public bool? PassFailResult { get; private set; }

        public IConnectorDefinition ConnectorDefinition { get; private set; }
        #endregion

        #region IFiberMeasurement implmentation

        public int FiberCount
        {
            get { return this._fiberCount; }
        }

        public IFiberImage GetFiber(int index)
        {
            // Lookup order is the collection, then the device with a 5000 timeout argument. A
            // result fetched from the device is written back to the collection. If both come up
            // empty the slot stays null, null is returned, and the next call tries again.
            if (!IsFiberLoaded(index))
            {
                //Load on demand
                if (this._resultCollection != null)
                {
                    CombinedInspectionResult result = this._resultCollection.Get(index);
                    if (result == null)
                    {
                        if (this._device != null && this._device.GetConnectorFiberTest(index, out result, 5000))
                        {
                            if (result != null)
                            {
                                this._resultCollection.Set(index, result);
                            }
                        }
                    }
                    if (result != null)
                    {
                        this._fibers[index] = new FiberInspection(result);
                    }
                }
            }
            return this._fibers[index];
        }
        #endregion

        #region IConnectorTest implementation

        public bool IsFiberLoaded(int index)
        {
            // Non-viewable cells count as loaded, so GetFiber returns their slot as it is and
            // never queries the collection or device for them.
            if (!this.FiberStates[index].IsViewable())
            {
                return true;
            }
            return this._fibers[index] != null;
        }

        public ReadOnlyCollection<RibbonConnectorCellState> FiberStates { get; private set; }
        #endregion
    }
}
