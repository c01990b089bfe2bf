/*
 * Keeps an editable working copy of the calibrations held by an ICalibrationStore and writes
 * changes back to it. The list and the name map must point at the same objects, so each method
 * updates both. SaveImmediately writes one calibration at once. ImportCalibration and
 * MarkForDeletion change only the working copy until CommitChanges sends the whole list and the
 * staged deletions to the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.Database
{
    public class CalibrationManagementHelper
    {
        #region Public Members

        public IEnumerable<Calibration> Calibrations { get { return m_calibrations; } }
        
        #endregion


        #region Constructor

        public CalibrationManagementHelper(ICalibrationStore calibrationStore)
        {
            _calibrationStore = calibrationStore;
            m_deletedCals = new List<Calibration>();
            m_calibrations = new List<Calibration>();
            // Clones are edited, so the store's objects stay untouched until a commit. If two
            // calibrations share a name, both clones stay in the list but the map keeps the later
            // one.
            foreach (Calibration cal in _calibrationStore.GetCalibrations())
                m_calibrations.Add(cal.Clone());
            m_namesMap = new Dictionary<string, Calibration>();
            foreach (Calibration cal in m_calibrations)
                m_namesMap[cal.Name] = cal;
        }
        #endregion

        #region Public Methods

        public void SaveImmediately(Calibration calibration)
        {
            /* this would happen if you create a calibration, activate a calibration, 
             * then switch back to original calibration menu */
            List<Calibration> toRemove = m_deletedCals.Where(c => c.Name == calibration.Name).ToList();
            // Staged deletions with the same name are dropped here and then passed to the store in
            // the same commit as this save.
            foreach (Calibration cal in toRemove)
                m_deletedCals.Remove(cal);

            if (calibration.Metadata.IsNewCalibration)
            {
                // new calibration
                m_namesMap[calibration.Name] = calibration;
              
                // A new calibration becomes the mapped entry itself, so the CopyFrom below copies
                // it onto itself.
                m_calibrations.Add(calibration);
            }
            else if (calibration.Metadata.OriginalName != calibration.Name)
            {
                // edit calibration with name change
                m_namesMap[calibration.Name] = m_namesMap[calibration.Metadata.OriginalName];
                // The same object moves to the new key. Every edit path then looks up
                // calibration.Name, so an edited calibration whose name or OriginalName is not in
                // the map throws KeyNotFoundException.
                m_namesMap.Remove(calibration.Metadata.OriginalName);
            }
           
            // whether it's editing an existing calibration or saving a new calibration, we have to copy
            m_namesMap[calibration.Name].CopyFrom(calibration, false);
            
            // Deletions matched above go to the store together with this calibration; otherwise
            // only this one is written.
            if (toRemove.Count > 0)
            {
                _calibrationStore.CommitChanges(new Calibration[] { m_namesMap[calibration.Name] }, toRemove);
            }
            else
            {
                _calibrationStore.CommitSingle(m_namesMap[calibration.Name]);
            }
            
            m_namesMap[calibration.Name].Metadata.ResetModificationStatus();
           }

        public void ImportCalibration(Calibration cal)
        {
            // A same-named entry is replaced in place, keeping its list position; otherwise the
            // calibration is appended. The imported object is stored as is, not cloned, and
            // nothing reaches the store yet.
            if (m_namesMap.ContainsKey(cal.Name))
            {
                for (int i = 0; i < m_calibrations.Count; ++i)
                    if (m_calibrations[i].Name == cal.Name)
                    {
                        m_calibrations[i] = cal;
                        break;
                    }
            }
            else
                m_calibrations.Add(cal);
            m_namesMap[cal.Name] = cal;
        }

        public void MarkForDeletion(Calibration calibration)
        {
            if (!m_deletedCals.Contains(calibration))
            {
                m_deletedCals.Add(calibration);
                m_calibrations.Remove(calibration);
                m_namesMap.Remove(calibration.Name);
            }
        }

        public void CommitChanges()
        {
            //log deletions
            foreach (Calibration c in m_deletedCals)
                ActivityMonitor.Instance.TrackEvent("Device Setup", "Delete Calibration", "name_" + c.Name + "~mic_" + c.Metadata.MicroscopeName, false);
            // Every working calibration is sent, not only the changed ones. The deletion list is
            // cleared only after the store call returns.
            _calibrationStore.CommitChanges(m_calibrations, m_deletedCals);
            m_deletedCals.Clear();
        }

        #endregion


        private List<Calibration> m_calibrations;
        private Dictionary<String, Calibration> m_namesMap;
        private List<Calibration> m_deletedCals;
        ICalibrationStore _calibrationStore;
    }
}
