/*
 * Stores a dictionary of named objects inside a PNG text tag as binary-serialized data encoded in
 * Base64. Reading EmbeddedObjects decodes the "ObjectData" tag once and caches the result. Save
 * writes the cached dictionary back into that tag, then the base class writes the file. A binder
 * set before reading controls how stored type names are resolved.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Graphix
{
	public class PngImage : PngImageBase
	{
		#region Fields and Properties

		IDictionary<string,object> _objectData;
		SerializationBinder _serializationBinder = new MappedSerializationBinder();

		public IDictionary<string, object> EmbeddedObjects
		{
			get
			{
				// Decoded only on first access. Edits to the returned dictionary are kept because
				// Save re-serializes this same instance.
				if (_objectData == null)
				{
					string objectData64 = GetTextTag("ObjectData");
					if (objectData64 != null)
					{
						using (MemoryStream ms = MiscUtils.Base64ToStream(objectData64))
						{
							BinaryFormatter formatter = new BinaryFormatter();
							if (_serializationBinder != null) formatter.Binder = _serializationBinder;
							_objectData = (IDictionary<string,object>)formatter.Deserialize(ms);
						}
					}
					else
					{
						// With no tag, an empty dictionary is cached, so callers can add entries
						// and Save will create the tag.
						_objectData = new Dictionary<string, object>();
					}
				}
				return _objectData;
			}
		}

		#endregion

		#region Constructors

		public PngImage()
		{
		}

		public PngImage(string filePath)
		{
			Load(filePath);
		}

		#endregion

		#region Public Methods

		public object GetLegacyEmbeddedObject(string key)
		{
			string objectBase64 = GetTextTag(key);
			if (!MiscUtils.IsNullOrEmpty(objectBase64))
			{
				using (MemoryStream ms = MiscUtils.Base64ToStream(objectBase64))
				{
					BinaryFormatter formatter = new BinaryFormatter();
					if (_serializationBinder != null) formatter.Binder = _serializationBinder;
                    object objToReturn = formatter.Deserialize(ms); 
					return objToReturn;
				}
			}
			return null;
		}
		
		public void Load(string filePath, SerializationBinder binder)
		{
			// Set before loading so that later decoding uses this binder. A null binder leaves the
			// formatter's default type resolution.
			_serializationBinder = binder;
			base.Load(filePath);
		}

        public override void Save(string filePath)
		{
    		// If EmbeddedObjects was never read, SetTextTag is skipped and the tag is not
    		// rewritten.
    		if (_objectData != null)
			{
				using (MemoryStream ms = new MemoryStream())
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(ms, _objectData);
					string objectData64 = MiscUtils.StreamToBase64(ms);
					SetTextTag("ObjectData", objectData64);
				}
			}
			base.Save(filePath);
		}

		#endregion
	}
}
