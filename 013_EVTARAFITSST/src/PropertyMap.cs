using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
	/// <summary>
	/// Wrapper around a JSON object as stored on the wire.  All values are settable via a typed
	/// setter.
	/// </summary>
	/// <remarks>Reader note:  a map and JSON calls this a JsonObject.  However, to avoid confusion
	/// between the wrapper and the underlying JSON implementation, this wrapper class is called
	/// PropertyMap.</remarks>
	public class PropertyMap : PropertyMapBase
	{
		/// <summary>
		/// The internal data storage for SST data once it has been converted to the underlying type.
		/// </summary>
		protected IDictionary<string, object> _map;

		/// <summary>
		///	Simple translation from the  serialization format to the given type from that
		/// serialization format.
		/// </summary>
		protected UnderlyingTypeConverter _converter = new PureDotNetConverter();
		
		internal PropertyMap(IDictionary<string, object> data)
		  : base()
		{
			_map = data;
		}

		public PropertyMap()
		{
			_map = new Dictionary<string, object>();
		}

		#region property access

		/// <summary>
		/// Returns true if the value at <paramref name="name"/> exists and is null.
		/// </summary>
		public override bool IsNull(string name)
		{
			return _map.ContainsKey(name) && (_map[name] == null);
		}

		/// <summary>
		/// Sets the value at <paramref name="name"/> to the equivalent of <c>null</c> in the underlying
		/// storage.
		/// </summary>
		public override void SetNull(string name)
		{
			_map[name] = null;
		}


		#endregion

		#region remarks

		/// <summary>
		/// Returns true if the item exists in the map, irrespective of its value.
		/// </summary>
		public override bool HasProperty(string name)
		{
			return _map.ContainsKey(name);
		}

		/// <summary>
		/// Removes the property from the map.
		/// </summary>
		public override void ClearProperty(string name)
		{
			_map.Remove(name);
		}

		/// <summary>
		/// Gets an enumerable over the property names for the values contained in this map.
		/// </summary>
		/// <remarks>If the underlying data store is modified while an enumerator over
		/// this enumerable is active, undefined behavior will result.</remarks>
		public override IEnumerable<string> PropertyNames
		{
			get
			{
				return _map.Keys;
			}
		}

		/// <summary>
		/// Gets the number of properties in this map.
		/// </summary>
		public override int PropertyCount
		{
			get
			{
				return _map.Keys.Count;
			}
		}

		/// <summary>
		/// Gets the type of the value stored at <paramref name="name"/>
		/// </summary>
		public override SSTType GetPropertyType(string name)
		{
			object dummy;
			_map.TryGetValue(name, out dummy);
			return SSTUtils.GetSSTType(dummy);
		}

		/// <summary>
		/// Clears all properties from this map.
		/// </summary>
		public override void ClearAll()
		{
			_map.Clear();
		}

		/// <summary>
		/// Returns false, PropertyMap instances are never read only.
		/// </summary>
		public override bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region internal methods

		protected override T GetProperty<T>(string name)
		{
			if(!_map.ContainsKey(name))
			{
				return default(T);
			}
			object obj = _map[name];
			object val = _converter.FromUnderlyingType(obj, typeof(T));
			if(val == null)
			{
				return default(T);
			}
			else
			{
				return (T)val;
			}
		}

		protected override void SetProperty<T>(string name, T value)
		{
			_map[name] = _converter.ToUnderlyingType(value);
		}

		protected override bool CanGetProperty<T>(string name)
		{
			if(!_map.ContainsKey(name))
			{
				return false;
			}
			return _converter.CanGetFromUnderlyingType(_map[name], typeof(T));
		}

		protected override IPropertyMap NewPropertyMap()
		{
			return new PropertyMap();
		}

		protected override IPropertyList NewPropertyList()
		{
			return new PropertyList();
		}

		#endregion

		public override IEnumerator<PropertyMapEntry> GetEnumerator()
		{
			return GetEnumerable().GetEnumerator();
		}

		private IEnumerable<PropertyMapEntry> GetEnumerable()
		{
			foreach (KeyValuePair<string, object> kv in _map)
			{
				string key = kv.Key;
				object val = kv.Value;
				if(val is IDictionary<string, object>)
				{
					val = _converter.FromUnderlyingType(val, typeof(IPropertyMap));
				}
				else if (val is IList<object>)
				{
					val = _converter.FromUnderlyingType(val, typeof(IPropertyList));
				}
				yield return new PropertyMapEntry(key, val, SSTUtils.GetSSTType(val));
			}
		}
		#region copying

		public void CopyFrom(IPropertyMap other)
		{
			//do one that is the same type in this assembly that we can directly copy over.
			PropertyMap pm = other as PropertyMap;
			if(pm != null)
			{
				_map.Clear();
				foreach(KeyValuePair<string, object> entry in pm._map)
				{
					object val = entry.Value;
					if(val is IDictionary<string, object>)
					{
						val = new Dictionary<string, object>((IDictionary<string, object>)val);
					}
					else if(val is IList<object>)
					{
						val = new List<object>((IList<object>) val);
					}
					_map.Add(entry.Key, val);
				}
			}
			else
			{
				//use our general purpose walker and copier
				SSTUtils.Copy(other, this);
			}
		}

		#endregion

		internal IDictionary<string, object> InternalMap
		{
			get
			{
				return _map;
			}
		}


	}
}
