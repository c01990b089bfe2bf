using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// The application's store of inspection profiles (a .pro file each), calibrations (one XML file) and
	/// calibration passwords, kept in the application data directory.
	/// </summary>
	public class FCPDatabase : IProfileStore, ICalibrationStore
	{
		private const string ProfilesFolder = "Profiles";
		private const string CalibrationsFile = "Calibrations.xml";
		private const string CalibrationSecurityFile = "CalibrationSecurity.dat";

		private readonly object _lock = new object();
		private List<InspectionProfile> _profiles;
		private List<Calibration> _calibrations;
		private List<CalibrationSecurityEntry> _passwords;

		/// <summary>
		/// Raised when profiles or calibrations have been saved or deleted.
		/// </summary>
		public event EventHandler ChangesCommitted;

		private static string DataDirectory
		{
			get { return FCProEnvironment.AppDataDirectory ?? AppDomain.CurrentDomain.BaseDirectory; }
		}

		#region Profiles

		public IEnumerable<InspectionProfile> GetProfiles()
		{
			lock (_lock)
			{
				LoadProfiles();
				return _profiles.ToList();
			}
		}

		/// <summary>
		/// The names of the read-only (factory) profiles of this store, which a device's profiles of the same name
		/// (from before its version 1.7.1) stand for.
		/// </summary>
		public ICollection<string> GetPre171ProfileNames()
		{
			return new HashSet<string>(GetProfiles().Where(p => p.IsReadOnly).Select(p => p.Name));
		}

		public void CommitChanges(IEnumerable<InspectionProfile> savedProfiles, IEnumerable<InspectionProfile> deletedProfiles)
		{
			foreach (InspectionProfile profile in deletedProfiles)
			{
				DeleteProfile(profile);
			}
			foreach (InspectionProfile profile in savedProfiles)
			{
				SaveInspectionProfile(profile);
			}
			SaveProfilesToDisk();
			RaiseChangesCommitted();
		}

		/// <summary>
		/// Adds the profile to the store, or replaces the stored profile of the same name.
		/// </summary>
		public void SaveInspectionProfile(InspectionProfile profile)
		{
			lock (_lock)
			{
				LoadProfiles();
				_profiles.RemoveAll(p => p.Name == profile.Name);
				_profiles.Add(profile);
			}
		}

		public void DeleteProfile(InspectionProfile profile)
		{
			lock (_lock)
			{
				LoadProfiles();
				_profiles.RemoveAll(p => p.Name == profile.Name);
			}
		}

		/// <summary>
		/// Writes the stored profiles to their files, and deletes the files of deleted profiles.
		/// </summary>
		public void SaveProfilesToDisk()
		{
			lock (_lock)
			{
				LoadProfiles();
				string folder = Path.Combine(DataDirectory, ProfilesFolder);
				Directory.CreateDirectory(folder);
				foreach (string file in Directory.GetFiles(folder, "*.pro"))
				{
					File.Delete(file);
				}
				foreach (InspectionProfile profile in _profiles)
				{
					profile.WriteToFile(Path.Combine(folder, FCProCore.ToSafeFileName(profile.Name) + ".pro"));
				}
			}
		}

		private void LoadProfiles()
		{
			if (_profiles != null)
			{
				return;
			}
			_profiles = new List<InspectionProfile>();
			string folder = Path.Combine(DataDirectory, ProfilesFolder);
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*.pro"))
				{
					_profiles.Add(new InspectionProfile(file));
				}
			}
			if (_profiles.Count == 0)
			{
				// A store that holds none starts from the factory profile (read-only, active for every microscope type).
				_profiles.Add(new InspectionProfile(new MemoryStream(Properties.Resources.DefaultProfile)));
			}
		}

		#endregion

		#region Calibrations

		public IEnumerable<Calibration> Calibrations
		{
			get { return GetCalibrations(); }
		}

		public IEnumerable<Calibration> GetCalibrations()
		{
			lock (_lock)
			{
				LoadCalibrations();
				return _calibrations.ToList();
			}
		}

		public void CommitChanges(IEnumerable<Calibration> savedCals, IEnumerable<Calibration> deletedCals)
		{
			foreach (Calibration cal in deletedCals)
			{
				DeleteCalibration(cal);
			}
			foreach (Calibration cal in savedCals)
			{
				SaveCalibration(cal, true, true, false);
			}
			SaveToDisk();
			RaiseChangesCommitted();
		}

		public void CommitSingle(Calibration savedCal)
		{
			SaveCalibration(savedCal, true, true);
			RaiseChangesCommitted();
		}

		/// <summary>
		/// Stores the calibration (same name and microscope as a stored one: copies its values and/or metadata into it).
		/// </summary>
		public void SaveCalibration(Calibration calibration, bool includeData, bool includeMetadata, bool saveToDisk = true)
		{
			lock (_lock)
			{
				LoadCalibrations();
				Calibration stored = _calibrations.FirstOrDefault(c => Calibration.AreEqual(c, calibration));
				if (stored == null)
				{
					_calibrations.Add(calibration.Clone());
				}
				else if (includeData)
				{
					stored.CopyFrom(calibration, includeMetadata);
				}
				else if (includeMetadata)
				{
					stored.Metadata.CopyFrom(calibration.Metadata);
				}
			}
			if (saveToDisk)
			{
				SaveToDisk();
			}
		}

		public void DeleteCalibration(Calibration calibration)
		{
			lock (_lock)
			{
				LoadCalibrations();
				_calibrations.RemoveAll(c => Calibration.AreEqual(c, calibration));
			}
			SaveToDisk();
		}

		/// <summary>
		/// Writes the stored calibrations and calibration passwords to their files.
		/// </summary>
		public void SaveToDisk()
		{
			lock (_lock)
			{
				LoadCalibrations();
				LoadPasswords();
				Directory.CreateDirectory(DataDirectory);
				new XDocument(new XElement("Calibrations", _calibrations.Select(c => c.ToXElement()))).Save(Path.Combine(DataDirectory, CalibrationsFile));
				using (FileStream stream = File.Create(Path.Combine(DataDirectory, CalibrationSecurityFile)))
				{
					new BinaryFormatter().Serialize(stream, _passwords);
				}
			}
		}

		/// <summary>
		/// A new calibration for the microscope, with the microns per pixel of its model (or of the named model).
		/// </summary>
		public Calibration GetDefaultCalibration(MicroscopeBase microscope, string modelName = null)
		{
			Calibration cal = new Calibration();
			cal.MicroscopeName = microscope.FullName;
			cal.MicronsPerPixel = GetDefaultMicronsPerPixel(modelName ?? microscope.FullName, cal.FiberType);
			cal.Metadata.IsNewCalibration = true;
			return cal;
		}

		/// <summary>
		/// The microns per pixel of the stored calibrations of the model for the fiber type; without any, that of a new calibration.
		/// </summary>
		public double GetDefaultMicronsPerPixel(string modelName, FiberType fiberType)
		{
			Calibration stored = GetCalibrations().FirstOrDefault(c => c.FiberType == fiberType && c.MicroscopeName != null && c.MicroscopeName.Contains(modelName));
			return (stored ?? new Calibration()).MicronsPerPixel;
		}

		private void LoadCalibrations()
		{
			if (_calibrations != null)
			{
				return;
			}
			_calibrations = new List<Calibration>();
			string file = Path.Combine(DataDirectory, CalibrationsFile);
			if (File.Exists(file))
			{
				foreach (XElement element in XDocument.Load(file).Root.Elements("Calibration"))
				{
					Calibration cal = new Calibration();
					cal.FromXElement(element);
					_calibrations.Add(cal);
				}
			}
		}

		#endregion

		/// <summary>
		/// The microscope name table (FC2 and FCPro names of each microscope type).
		/// </summary>
		internal IEnumerable<MicroscopeName> MicroscopeNameEntries
		{
			get { return MicroscopeUtils.MicroscopeNames ?? Enumerable.Empty<MicroscopeName>(); }
		}

		#region Calibration passwords

		public bool HasCalibrationsPassword(string microscopeName)
		{
			return GetCalibrationsPasswordHash(microscopeName) != null;
		}

		/// <summary>
		/// The hash of the password that guards the microscope's calibrations, or null when there is none.
		/// </summary>
		public string GetCalibrationsPasswordHash(string microscopeName)
		{
			lock (_lock)
			{
				LoadPasswords();
				CalibrationSecurityEntry entry = _passwords.FirstOrDefault(e => e.MicroscopeFCProFullName == microscopeName);
				return (entry != null) ? entry.PasswordHashBase64 : null;
			}
		}

		public void AddCalibrationPassword(string microscopeName, string passwordHash)
		{
			lock (_lock)
			{
				LoadPasswords();
				_passwords.RemoveAll(e => e.MicroscopeFCProFullName == microscopeName);
				_passwords.Add(new CalibrationSecurityEntry { MicroscopeFCProFullName = microscopeName, PasswordHashBase64 = passwordHash });
			}
			SaveToDisk();
		}

		public void RemoveCalibrationPassword(string microscopeName)
		{
			lock (_lock)
			{
				LoadPasswords();
				_passwords.RemoveAll(e => e.MicroscopeFCProFullName == microscopeName);
			}
			SaveToDisk();
		}

		private void LoadPasswords()
		{
			if (_passwords != null)
			{
				return;
			}
			string file = Path.Combine(DataDirectory, CalibrationSecurityFile);
			if (File.Exists(file))
			{
				using (FileStream stream = File.OpenRead(file))
				{
					_passwords = (List<CalibrationSecurityEntry>)new BinaryFormatter() { Binder = new MappedSerializationBinder() }.Deserialize(stream);
				}
			}
			else
			{
				_passwords = new List<CalibrationSecurityEntry>();
			}
		}

		#endregion

		private void RaiseChangesCommitted()
		{
			if (ChangesCommitted != null)
			{
				ChangesCommitted(this, EventArgs.Empty);
			}
		}
	}
}
