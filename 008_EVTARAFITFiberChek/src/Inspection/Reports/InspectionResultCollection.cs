using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.FiberChek.Inspection.Reports 
{
	/// <summary>Provides in-memory caching of InspectionResults with the ability
	// to serialize them to disk and unload them from memory.</summary>
	public class InspectionResultCollection
	{
		private class CacheInfo {
			public int Index;
			public string FilePath;
			public CombinedInspectionResult Item;
			public bool IsCached;
		}

		/// <summary>Holds the deserialization binder that causes assemblies to not have to match version and
		/// have a safe way to deserialize in the future if the assembly where the classes in saved files exist have moved</summary>
		private static readonly System.Runtime.Serialization.SerializationBinder _DeserializationBinder;

		/// <summary>Initializes static values</summary>
		static InspectionResultCollection() {
			Logger = log4net.LogManager.GetLogger(typeof(InspectionResultCollection).Name);
			MappedSerializationBinder binder = new MappedSerializationBinder();
			// Saved files reference System.Drawing.Size, and this mapping binds them to the Size
			// type loaded now, so the assembly version need not match.
			binder.MapToType(@"System\.Drawing", @"System\.Drawing\.Size", typeof(Size));
			_DeserializationBinder = binder;
		}

		/// <summary>
		/// The logger
		/// </summary>
		private static log4net.ILog Logger;

		/// <summary>Maps index to cache info</summary>
		private Dictionary<int, CacheInfo> _cacheMap;

		/// <summary>Holds the greatest index key</summary>
		private int _greatestIndex = -1;

		/// <summary>Holds the current item being worked on</summary>
		private CacheInfo _currentItem;

		/// <summary>Holds the critical section lock object</summary>
		private object _lock = new object();

		/// <summary>Holds the cache directory</summary>
		private string _cacheDir;

		/// <summary>Holds the indices file</summary>
		private string _indexFile;

		/// <summary>Holds a value indicating whether or not to serialize items on a thread or on the main thread</summary>
		private bool _serializeOnThread = true;

		/// <summary>Initializes a new instance of the InspectionResultCollection class</summary>
		/// <param name="cacheDirectory">Directory to cache inspection results</param>
		public InspectionResultCollection(string cacheDirectory) {
			_cacheDir = cacheDirectory;
			_cacheMap = new Dictionary<int, CacheInfo>();
			_indexFile = Path.Combine(_cacheDir, "Index.txt");
			AuxInfo = new PropertyMap();
			Load();
		}

		/// <summary>Loads cache info from the cache directory on disk</summary>
		private void Load() {
			// A missing directory leaves the collection empty. SerializeNow creates it on the
			// first write.
			if (!Directory.Exists(_cacheDir)) {
				return;
			}
			// note: just index the files instead of using an index.txt file because another process shouldn't write to the index.txt file

			// index the files
			foreach (var file in Directory.GetFiles(_cacheDir, "*.fcir")) {
				CacheInfo cacheInfo = new CacheInfo();
				int index;
				// Only files named by an integer are indexed; any other .fcir name is skipped.
				// FilePath holds just the file name and is later combined with _cacheDir. IsCached
				// with a null Item means the result is loaded lazily on Get.
				if (int.TryParse(Path.GetFileNameWithoutExtension(file), out index)) {
					cacheInfo.Index = index;
					cacheInfo.FilePath = Path.GetFileName(file);
					cacheInfo.IsCached = true;
					_cacheMap.Add(index, cacheInfo);
				}
			}

			// determine the greatest index
			_greatestIndex = -1;
			// Example: files 0, 3 and 7 give 7, so the next Add uses 8.
			foreach (int index in _cacheMap.Keys) {
				_greatestIndex = Math.Max(_greatestIndex, index);
			}

			// load aux info
			string auxInfoFile = Path.Combine(_cacheDir, "AuxInfo.json");
			if (File.Exists(auxInfoFile)) {
				SSTUtils.ReadJSON(auxInfoFile, AuxInfo);
			}
		}

		/// <summary>Adds an inspection result to the collection</summary>
		/// <param name="result"></param>
		public void Add(CombinedInspectionResult result) {
			if (result == null) {
				throw new ArgumentNullException("result");
			}

			// Caching the previous item comes first, so it is written and unloaded before
			// _currentItem is replaced.
			lock (_lock) {
				// if we had a current working item, cache it
				CacheCurrentItem(true);

				// now track the new item
				_greatestIndex++;
				// The new index is one past the greatest. In an empty collection (-1) the first
				// item gets 0 and the file "0.fcir", a name that Load can parse back.
				_currentItem = new CacheInfo() { Index = _greatestIndex, Item = result, FilePath = _greatestIndex.ToInvariantString() + ".fcir" };
				_cacheMap.Add(_greatestIndex, _currentItem);

				// attach the collectionchanged event to readings so we know to cache them again
				TryAttachCollectionChangedEvent();
			}
		}

		/// <summary>Sets an inspection result in the collection at the specified index</summary>
		/// <param name="index"></param>
		/// <param name="result"></param>
		public void Set(int index, CombinedInspectionResult result) {
			lock (_lock) {
				if (index < 0) {
					throw new ArgumentOutOfRangeException("index", "index must be greater than or equal to zero.");
				}

				if (_cacheMap.ContainsKey(index)) {
					// caching the current item may increase the greatest index	so cache before we check for a valid index

					// if we had a current working item, cache it
					if (_currentItem != null && _currentItem.Index != index) {
						CacheCurrentItem(true);
					}

					// set current item to the one passed in
					_currentItem = _cacheMap[index];
					// Setting the same instance again returns early. The dirty flag is left as it
					// is and the readings event is not attached a second time.
					if (result != null && _currentItem.Item == result) {
						return;
					}

					// if it exists already just replace the item
					_currentItem.Item = result;
					// Replacing the item marks it dirty. A null result leaves the entry in place
					// with nothing to serialize, and Get then returns null for it.
					_currentItem.IsCached = false;
				}
				else if(result != null) {
					// if we had a current working item, cache it
					CacheCurrentItem(true);

					// set new current item
					_currentItem = new CacheInfo() { Index = index, Item = result, FilePath = index.ToInvariantString() + ".fcir" };

					// may need to update the greatest index
					_greatestIndex = Math.Max(_greatestIndex, index);

					// add it to the cache
					_cacheMap[index] = _currentItem;
				}

				// attach the collectionchanged event to readings so we know to cache them again
				TryAttachCollectionChangedEvent();
			}
		}

		/// <summary>Gets an inspection result at the specified index</summary>
		/// <param name="index">Index of item to retrieve</param>
		/// <returns>Returns the inspection result at the specified index</returns>
		public CombinedInspectionResult Get(int index) {
			CombinedInspectionResult item = null;

			lock (_lock) {
				if (_cacheMap.ContainsKey(index)) {
					// if we had a current working item, cache it
					if (_currentItem != null && _currentItem.Index != index) {
						// The requested item is not cached first when it is already current, so it
						// is not written, dropped and read back.
						CacheCurrentItem(true);
					}

					// set current item to the one requested
					_currentItem = _cacheMap[index];

					// load from cache if needed
					if (_currentItem.Item != null) {
						item = _currentItem.Item;
					}
					else if (_currentItem.IsCached) {
						item = Deserialize(Path.Combine(_cacheDir, _currentItem.FilePath));
						_currentItem.Item = item;

						// attach the collectionchanged event to readings so we know to cache them again
						TryAttachCollectionChangedEvent();
					}
				}
			}
			return item;
		}

		/// <summary>Attempts to attach the collectionchanged event to readings so we know to cache them again</summary>
		private void TryAttachCollectionChangedEvent() {
			if (_currentItem != null && _currentItem.Item != null) {
				INotifyCollectionChanged ncc = _currentItem.Item.LinkedOPMReadings as INotifyCollectionChanged;
				if (ncc != null) {
					ncc.CollectionChanged += opmReadings_CollectionChanged;
				}
			}
		}

		/// <summary>Attempts to detach the collectionchanged event from the readings</summary>
		private void TryDetachCollectionChangedEvent() {
			if (_currentItem != null && _currentItem.Item != null) {
				INotifyCollectionChanged ncc = _currentItem.Item.LinkedOPMReadings as INotifyCollectionChanged;
				if (ncc != null) {
					ncc.CollectionChanged -= opmReadings_CollectionChanged;
				}
			}
		}

		/// <summary>Handles the collection changed event on the readings</summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Event args</param>
		private void opmReadings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// Any subscribed readings collection marks the current item dirty, whoever the sender
			// is. Only the current item's readings should stay attached.
			if (_currentItem != null && _currentItem.Item != null) {
				_currentItem.IsCached = false;
			}
		}

		/// <summary>Attempts to get an item at the specified index from the cache</summary>
		/// <param name="index">The index of the item to get</param>
		/// <param name="item">The item retrieved from the cache or null if Try() returns false</param>
		/// <returns>Returns true on success and false on failure</returns>
		public bool TryGet(int index, out CombinedInspectionResult item) {
			item = null;
			bool success = true;
			lock (_lock) {
				if (_cacheMap.ContainsKey(index)) {
					// if we had a current working item, cache it
					if (_currentItem != null && _currentItem.Index != index) {
						CacheCurrentItem(true);
					}

					// set current item to the one requested
					_currentItem = _cacheMap[index];

					// load from cache if needed
					if (_currentItem.Item != null) {
						item = _currentItem.Item;
					}
					else if (_currentItem.IsCached) {
						try {
							item = Deserialize(Path.Combine(_cacheDir, _currentItem.FilePath));
						}
						catch (Exception e) {
							Logger.Error(string.Format("Error getting cache from file \"{0}\\{1}\"", _cacheDir, _currentItem.FilePath), e);
							success = false;
						}
						// After a failed read the entry keeps IsCached with a null Item, so a
						// later TryGet tries the file again.
						_currentItem.Item = item;
					}

					// attach the collectionchanged event to readings so we know to cache them again
					TryAttachCollectionChangedEvent();
				}
			}
			return success;
		}

		/// <summary>Deletes an inspection result at the specified index</summary>
		/// <param name="index"></param>
		public void Delete(int index) {
			lock (_lock) {
				if (_cacheMap.ContainsKey(index)) {
					// take care of file system
					CacheInfo cacheInfo = _cacheMap[index];
					// A file that cannot be deleted is logged, and the entry is removed from the
					// map anyway.
					try {
						if (cacheInfo != null && cacheInfo.FilePath != null) {
							string filePath = Path.Combine(_cacheDir, cacheInfo.FilePath);
							if (File.Exists(filePath)) {
								File.Delete(filePath);
							}
						}
					}
					catch (Exception ex) {
						Logger.Error(string.Format("Error deleting cache file \"{0}\"", cacheInfo.FilePath), ex);
					}

					// delete the entry
					_cacheMap.Remove(index);

					// if the deleted index is the current working item, clear it
					if (_currentItem != null && _currentItem.Index == index) {
						_currentItem = null;
					}

					// recalc greatest index
					_greatestIndex = -1;
					// Recalculated on every delete. Deleting 7 from {0, 3, 7} gives 3, so the next
					// Add reuses 4. With no entries left it is -1.
					foreach (int i in _cacheMap.Keys) {
						_greatestIndex = Math.Max(_greatestIndex, i);
					}
				}
			}
		}

		/// <summary>Deletes all inspection results</summary>
		public void DeleteAll() {
			lock (_lock) {
				foreach (CacheInfo cacheInfo in _cacheMap.Values) {
					try {
						if (cacheInfo != null && cacheInfo.FilePath != null) {
							string filePath = Path.Combine(_cacheDir, cacheInfo.FilePath);
							if (File.Exists(filePath)) {
								File.Delete(filePath);
							}
						}
					}
					catch (Exception ex) {
						Logger.Error(string.Format("Error deleting cache file \"{0}\"", cacheInfo.FilePath), ex);
					}
				}

				// reset state
				_currentItem = null;
				_cacheMap.Clear();
				_greatestIndex = -1;
			}
		}

		/// <summary>Gets or sets a value indicating whether or not to serialize items on a thread or on the main thread</summary>
		public bool SerializeOnThread {
			get {
				return _serializeOnThread;
			}
			set {
				_serializeOnThread = value;
			}
		}

		/// <summary>Gets the greatest index key</summary>
		public int GreatestIndex {
			get {
				return _greatestIndex;
			}
		}

		/// <summary>Gets the number of inspection results in the collection</summary>
		public int Count {
			get {
				return _cacheMap.Count;
			}
		}

		/// <summary>Gets an enumeration of sorted indices in the collection</summary>
		public IEnumerable<int> Indices {
			get {
				// Sorted ascending and copied to an array, so callers can enumerate while the map
				// changes.
				return _cacheMap.Keys.OrderBy<int, int>(i => i).ToArray();
			}
		}

		/// <summary>Gets the cache directory</summary>
		public string CacheDirectory {
			get { return _cacheDir; }
		}

		/// <summary>Cache inspection result to disk and remove from memory</summary>
		public void CacheCurrentItem() {
			// The public overload writes the item but keeps it in memory.
			CacheCurrentItem(false);
		}

		/// <summary>Clears the IsCached flag on the current item</summary>
		public void ClearCurrentItemCachedFlag() {
			if (_currentItem != null) {
				_currentItem.IsCached = false;
			}
		}

		/// <summary>cache inspection result to disk and optionally erase it from memory</summary>
		/// <param name="discardInspResult">determines whether to discard the inspections results from memory</param>
		private void CacheCurrentItem(bool discardInspResult) {
			if (_currentItem != null && _currentItem.Item != null) {
				// serialize only if the item is dirty
				if (!_currentItem.IsCached) {
					// serialize
					if (SerializeOnThread && !discardInspResult) {
						Serialize(_currentItem.Item, Path.Combine(_cacheDir, _currentItem.FilePath));
					}
					else if (!SerializeNow(_currentItem.Item, Path.Combine(_cacheDir, _currentItem.FilePath))) {
						return;
					}
					// When serialization runs in the background, the item is marked cached as soon
					// as the write is queued, not when it finishes.
					_currentItem.IsCached = true;
				}

				// release from memory
				if (discardInspResult) {
					// Detach before nulling the item. The handler only looks at _currentItem, so
					// readings left subscribed would mark whichever item is current as dirty.
					TryDetachCollectionChangedEvent();
					_currentItem.Item = null;
				}
			}
		}

		/// <summary>Gets the auxiliary info</summary>
		public IPropertyMap AuxInfo { get; private set; }

		/// <summary>Caches the auxiliary info</summary>
		public void CacheAuxInfo() {
			string auxInfoFile = Path.Combine(_cacheDir, "AuxInfo.json");
			// With no properties, the file is deleted so Load does not restore stale values.
			if (AuxInfo.PropertyCount > 0) {
				SSTUtils.WriteJSON(AuxInfo, auxInfoFile);
			}
			else {
				if (File.Exists(auxInfoFile)) {
					File.Delete(auxInfoFile);
				}
			}
		}

		/// <summary>Gets the next file path to which a result should be serialized</summary>
		/// <returns></returns>
		private string GetNextFilePath() {
			if (!Directory.Exists(_cacheDir)) {
				Directory.CreateDirectory(_cacheDir);
			}
			return Guid.NewGuid().ToString("D") + ".fcir";
		}

		/// <summary>Deserializes a file into a new object and returns it</summary>
		/// <remarks>Can throw runtime.serialization.serializationexception, System.ArgumentException, System.ArgumentNullException, System.IO.FileNotFoundException</remarks>
		/// <param name="filePath">file to deserialize</param>
		/// <returns>returns the new object</returns>
		private static CombinedInspectionResult Deserialize(string filePath) {
			CombinedInspectionResult newItem = null;
			using (FileStream fs = File.Open(filePath, FileMode.Open)) {
				// With "as", a file holding another type yields null instead of throwing.
				newItem = new BinaryFormatter() { Binder = _DeserializationBinder }.Deserialize(fs) as CombinedInspectionResult;
			}

			return newItem;
		}

		/// <summary>Serializes an object to a file on the current thread</summary>
		/// <param name="item">the object to serialize</param>
		/// <param name="filePath">the file to store the object in</param>
		/// <returns>Returns true if the file was written</returns>
		private static bool SerializeNow(CombinedInspectionResult item, string filePath) {
			if (item.AuxInfo.HasProperty("SerializeImagesWaitHandle")) {
				// there is a wait handle attached so wait until it says its okay to serialize
				((EventWaitHandle)item.AuxInfo.Get("SerializeImagesWaitHandle")).WaitOne(10000);
			}

			try {
				Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				using (FileStream fs = File.Create(filePath)) {
					new BinaryFormatter().Serialize(fs, item);
				}
				return true;
			}
			catch (Exception ex) {
				// The exception is rethrown on the marshaller's thread, wrapped in
				// ThreadException, so it surfaces there. This matters when the write ran on a pool
				// thread.
				ThreadMarshallerService.GetThreadMarshaller().InvokeAsync(new Action(() => {
					throw new ThreadException(ex);
				}));
				return false;
			}
		}

		/// <summary>Serializes an object to a file on its own thread</summary>
		/// <param name="item">the object to serialize</param>
		/// <param name="filePath">the file to store the object in</param>
		private static void Serialize(CombinedInspectionResult item, string filePath) {
			// The caller gets no result from this write. Failures are reported only through the
			// marshaller in SerializeNow.
			ThreadPool.QueueUserWorkItem(e => {
				SerializeNow(item, filePath);
			});
		}

		/// <summary>Clears the current item result</summary>
		internal void ClearCurrentItemResult()
		{
			// Writes the current item synchronously and unloads it.
			CacheCurrentItem(true);
		}
	}
}
