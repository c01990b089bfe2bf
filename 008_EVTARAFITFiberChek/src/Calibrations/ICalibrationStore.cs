using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Calibrations
{
	/// <summary>
	/// Implemented by a class that provides persistent storage to the calibration store.
	/// </summary>
	public interface ICalibrationStore
	{
		/// <summary>
		/// Get all <see cref="Calibration"/> instances from the db.
		/// These objects are independent of the data store.
		/// </summary>
		/// <returns></returns>
		IEnumerable<Calibration> GetCalibrations();

		/// <summary>
		/// Notifies interested handlers that the calibrations store has changed
		/// and reason one should force a revalidation of calibration status.
		/// </summary>
		event System.EventHandler ChangesCommitted;

		/// <summary>
		/// Commits changes to the data store, save and/or delete calibrations
		/// </summary>
		/// <param name="savedCals">Calibrations to save to the database</param>
		/// <param name="deletedCals">Calibrations to remove from the database</param>
		void CommitChanges(IEnumerable<Calibration> savedCals, IEnumerable<Calibration> deletedCals);

		/// <summary>
		/// Commits new/modified calibration instance immediately
		/// </summary>
		/// <param name="savedCal">The calibration object to save</param>
		void CommitSingle(Calibration savedCal);
	}
}
