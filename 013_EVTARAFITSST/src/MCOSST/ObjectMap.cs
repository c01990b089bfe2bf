using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// Concrete implementation of a bag suitable to be the root parent container contained in the 
    /// bag of a message bag.  Essentially any object in general if it implements IObjectMappable or a
    /// suitable IObjectMapper is supplied.
    /// </summary>
    public class ObjectMap : IObjectMap
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data"></param>
        public ObjectMap(IPropertyMap data) : this(data, null, false, null) { }
        /// <summary>
        /// Constructor where an initial set of mappers can be provided.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="mappers"></param>
        public ObjectMap(IPropertyMap data, IDictionary<Type, IObjectMapper> mappers) : this(data, mappers, true, null) { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data"></param>
        /// <param name="mappers"></param>
        /// <param name="checkMappers"></param>
        /// <param name="root"></param>
        protected ObjectMap(IPropertyMap data, IDictionary<Type, IObjectMapper> mappers, bool checkMappers, ObjectMap root)
        {
            _data = data;
            if (mappers == null)
                _mappers = new Dictionary<Type, IObjectMapper>();
            else
            {
                if (checkMappers)
                    foreach (KeyValuePair<Type, IObjectMapper> pair in mappers)
                        if (!pair.Value.CanMapType(pair.Key))
                            throw new MCOSSTException(String.Format("The {0} keyed at type {1} says that it cannot " +
                                "map this type.", typeof(IObjectMapper).FullName, pair.Key.FullName));
                _mappers = new Dictionary<Type, IObjectMapper>(mappers);
            }
            _root = root == null ? this : root;
        }
        /// <summary>
        /// Method to get an object singular sub bag object of the specified name and type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public T GetObject<T>(String name)
        {
            StackLevel++;
            T ret;
            if (StackLevel == 1)
                try
                {
                    ret = DoGetObject<T>(name);
                }
                catch (MCOSSTException)
                {
                    StackLevel = 0;
                    throw;
                }
                catch (Exception ex)
                {
                    StackLevel = 0;
                    throw new MCOSSTException(String.Format("Exception thrown while getting object named \"{0}\"", name), ex);
                }
            else
                ret = DoGetObject<T>(name);
            StackLevel--;
            return ret;
        }
        /// <summary>
        /// Method to set a singular sub bag property of the specified name to the source object.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="obj"></param>
        public void SetObject(String name, object obj)
        {
            StackLevel++;
            if (StackLevel == 1)
                try
                {
                    DoSetObject(name, obj);
                }
                catch (Exception ex)
                {
                    StackLevel = 0;
                    throw new MCOSSTException(String.Format("Exception throw while setting object named \"{0}\"", name), ex);
                }
            else
                DoSetObject(name, obj);
            StackLevel--;
        }
        /// <summary>
        /// Method to get a collection of objects stored as a sub bag along with its name and the type of object
        /// contained therein.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public IEnumerable<T> GetCollection<T>(String name)
        {
            StackLevel++;
            IEnumerable<T> ret;
            if (StackLevel == 1)
                try
                {
                    ret = DoGetCollection<T>(name);
                }
                catch (MCOSSTException)
                {
                    StackLevel = 0;
                    throw;
                }
                catch (Exception ex)
                {
                    StackLevel = 0;
                    throw new MCOSSTException(String.Format("Exception thrown while getting collection named \"{0}\"", name), ex);
                }
            else
                ret = DoGetCollection<T>(name);
            StackLevel--;
            return ret;
        }
        /// <summary>
        /// Method to set a sub bag collection of objects stored as a sub bag ultimately.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="collection"></param>
        public void SetCollection<T>(String name, IEnumerable<T> collection)
        {
            StackLevel++;
            if (StackLevel == 1)
                try
                {
                    DoSetCollection<T>(name, collection);
                }
                catch (Exception ex)
                {
                    StackLevel = 0;
                    throw new MCOSSTException(String.Format("Exception thrown while setting collection named \"{0}\"", name), ex);
                }
            else
                DoSetCollection(name, collection);
            StackLevel--;
        }
        /// <summary>
        /// Method to get the root object in this bag.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetRootObject<T>()
        {
            StackLevel++;
            T ret;
            if (StackLevel == 1)
                try
                {
                    ret = GetObject<T>(this);
                }
                catch (Exception ex)
                {
                    StackLevel = 0;
                    throw new MCOSSTException(String.Format("Exception thrown while getting root object"), ex);
                }
            else
                ret = GetObject<T>(this);
            StackLevel--;
            return ret;
        }
        /// <summary>
        /// Method to set this bag as though it were the root object.  This clears all existing contents and
        /// sets the object as the root ultimately.
        /// </summary>
        /// <param name="obj"></param>
        public void SetRootObject(object obj)
        {
            ClearAll();
            StackLevel++;
            if (StackLevel == 1)
                try
                {
                    SetObject(obj, this);
                }
                catch (Exception ex)
                {
                    StackLevel = 0;
                    throw new MCOSSTException(String.Format("Exception thrown while setting root object"), ex);
                }
            else
                SetObject(obj, this);
            StackLevel--;
        }

        /// <summary>
        /// Internal method to get an object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        private T DoGetObject<T>(String name)
        {
            IPropertyMap dat = _data.GetPropertyMap(name);
            if (dat == null)
            {
                if (_data.HasProperty(name) && _data.IsNull(name))
                    return default(T);
                else
                    throw new MCOSSTException(String.Format("Object named \"{0}\" not found.", name));
            }
            return GetObject<T>(new ObjectMap(dat, _mappers, false, _root));
        }
        /// <summary>
        /// Internal method to set an object.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="obj"></param>
        private void DoSetObject(String name, object obj)
        {
            if (obj == null)
            {
                _data.SetNull(name);
                return;
            }
            IPropertyMap data = _data.SetNewPropertyMap(name);
            SetObject(obj, new ObjectMap(data, _mappers, false, _root));
        }
        /// <summary>
        /// Internal method to get a collection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        private IEnumerable<T> DoGetCollection<T>(String name)
        {
            IPropertyList list = _data.GetPropertyList(name);
            if (list == null)
            {
                if (_data.HasProperty(name) && _data.IsNull(name))
                    return null;
                else
                    throw new MCOSSTException(String.Format("Object named \"{0}\" not found.", name));
            }
            T[] ret = new T[list.Count];
            ObjectMap bag = new ObjectMap(null, _mappers, false, _root);
            for(int index = 0; index < ret.Length; index++)
            {
                IPropertyMap dat = list.GetPropertyMap(index);
                if (dat == null)
                {
                    if (list.IsNull(index))
                    {
                        ret[index] = default(T);
                        continue;
                    }
                    else
                        throw new MCOSSTException(String.Format("Cannot get object at index {0}", index));
                }
                bag._data = dat;
                ret[index] = GetObject<T>(bag);
            }
            return ret;
        }
        /// <summary>
        /// Internal method to set a collection.  
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="collection"></param>
        private void DoSetCollection<T>(String name, IEnumerable<T> collection)
        {
            if (collection == null)
            {
                _data.SetNull(name);
                return;
            }
            IPropertyList list = _data.SetNewPropertyList(name);
            ObjectMap bag = new ObjectMap(null, _mappers, false, _root);
            foreach (T obj in collection)
            {
                IPropertyMap dat = list.AddNewPropertyMap();
                bag._data = dat;
                SetObject(obj, bag);
                if (obj == null)
                    list.SetNull(list.Count - 1);
            }
        }
        /// <summary>
        /// Property to return the current stack level of the running operation.  This is to allow me to throw 
        /// MCOSST exceptions without warppign MCOSST exceptions into MCOSST exceptions in a recursive
        /// staircase effect.
        /// </summary>
        private int StackLevel
        {
            get { return _root._stackLevel; }
            set { _root._stackLevel = value; }
        }
        /// <summary>
        /// Protected virtual method to perform the deserialization.  Will first try to create the object
        /// via the sst object constructor if the .NET type is an sst bag type.  Else it will use any
        /// required mappers to get the object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        protected virtual T GetObject<T>(ObjectMap source)
        {
            Type type = typeof(T);
            if (typeof(IObjectMappable).IsAssignableFrom(typeof(T)))
            {
                ConstructorInfo info = type.GetConstructor(new Type[] { typeof(IObjectMap) });
                if (info == null)
                    throw new MCOSSTException(String.Format("The type {0} implements {1} but does not have a public constructor with " +
                        "exactly one parameter of type {2}", typeof(T).FullName, typeof(IObjectMappable).FullName, typeof(IObjectMap).FullName));
                return (T)info.Invoke(new object[] { source });
            }
            if (!_mappers.ContainsKey(type))
                throw new MCOSSTException(String.Format("The type {0} does not implement {1} and no suitable {2} for this " +
                    "type was found.",type.FullName, typeof(IObjectMappable).FullName, typeof(IObjectMapper).FullName));
            return _mappers[type].GetObject<T>(source);
        }
        /// <summary>
        /// Protected virtual method to perform the serialization.  Will first try to get the dest bag to use
        /// the object's serialization method.  Else it will find a suitable mapper either based on the object's
        /// type or the first suitable type or super type which can handle it.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        protected virtual void SetObject(object source, ObjectMap dest)
        {
            if (source == null)
                return;

            Type srcType = source.GetType();
            //try specialized if exists
            if (source is IObjectMappable)
            {
                IObjectMappable mappable = source as IObjectMappable;
                mappable.MapTo(dest);
                return;
            }
            IObjectMapper mapper = null;
            if (_mappers.ContainsKey(srcType))
                mapper = _mappers[srcType];
            else
            {
                //find superclass or interface for which a mapper exists
                Type type = _mappers.Keys.FirstOrDefault((t) => t.IsAssignableFrom(srcType));
                if (type != null)
                    mapper = _mappers[type];
            }
            if (mapper == null)
                throw new MCOSSTException(String.Format("The object does not implement {0} and no suitable {1} for this " +
                    "type was found.", typeof(IObjectMappable).FullName, typeof(IObjectMapper).FullName));
            mapper.PutObject(source, dest);
        }

        #region boolean property/structure member access methods
        /// <summary>
        /// Gets the boolean property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool GetBool(string name)
        {
            return _data.GetBool(name);
        }
        /// <summary>
        /// Sets the boolean property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetBool(string name, bool value)
        {
            _data.SetBool(name, value);
        }
        /// <summary>
        /// Returns true if the property is a boolean.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CanGetBool(string name)
        {
            return _data.CanGetBool(name);
        }
        #endregion
        #region int property/structure member access methods
        /// <summary>
        /// Gets the int property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetInt(string name)
        {
            return _data.GetInt(name);
        }
        /// <summary>
        /// Sets the int property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetInt(string name, int value)
        {
            _data.SetInt(name, value);
        }
        /// <summary>
        /// Returns true if the property is an int.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CanGetInt(string name)
        {
            return _data.CanGetInt(name);
        }
        #endregion
        #region double property/structure member access methods
        /// <summary>
        /// Gets the double property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public double GetDouble(string name)
        {
            return _data.GetDouble(name);
        }
        /// <summary>
        /// Sets the double property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetDouble(string name, double value)
        {
            _data.SetDouble(name, value);
        }
        /// <summary>
        /// Returns true if the property is a double.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CanGetDouble(string name)
        {
            return _data.CanGetDouble(name);
        }
        #endregion
        #region long property/structure member access methods
        /// <summary>
        /// Gets the long property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public long GetLong(string name)
        {
            return _data.GetLong(name);
        }
        /// <summary>
        /// Sets the long property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetLong(string name, long value)
        {
            _data.SetLong(name, value);
        }
        /// <summary>
        /// Returns true if the property is a long.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CanGetLong(string name)
        {
            return _data.CanGetLong(name);
        }
        #endregion
        #region string property/structure member access methods
        /// <summary>
        /// Gets the string property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetString(string name)
        {
            return _data.GetString(name);
        }
        /// <summary>
        /// Sets the string property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetString(string name, string value)
        {
            _data.SetString(name, value);
        }
        /// <summary>
        /// Returns true if the property is a string.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CanGetString(string name)
        {
            return _data.CanGetString(name);
        }
        #endregion
        #region date time property/structure member access methods
        /// <summary>
        /// Gets the date time property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DateTimeOffset GetDate(string name)
        {
            return _data.GetDate(name);
        }
        /// <summary>
        /// Sets the date time property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetDate(string name, DateTimeOffset value)
        {
            _data.SetDate(name, value);
        }
        /// <summary>
        /// Returns true if the property is a date time.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CanGetDate(string name)
        {
            return _data.CanGetDate(name);
        }
        #endregion
        #region binary property/structure member access methods
        /// <summary>
        /// Gets the binary property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public byte[] GetBinary(string name)
        {
            return _data.GetBinary(name);
        }
        /// <summary>
        /// Sets the binary property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetBinary(string name, byte[] value)
        {
            _data.SetBinary(name, value);
        }
        /// <summary>
        /// Returns true if the property is binary data.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CanGetBinary(string name)
        {
            return _data.CanGetBinary(name);
        }
        #endregion
        #region property map property/structure member access methods
        /// <summary>
        /// Gets the property map property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IPropertyMap GetPropertyMap(string name)
        {
            return _data.GetPropertyMap(name);
        }
        /// <summary>
        /// Sets the property map property for the given name.
        /// </summary>
        /// <param name="name"></param>
        public IPropertyMap SetNewPropertyMap(string name)
        {
            return _data.SetNewPropertyMap(name);
        }
        /// <summary>
        /// Returns true if the property is a property map.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CanGetPropertyMap(string name)
        {
            return _data.CanGetPropertyMap(name);
        }
        #endregion
        #region property list property/structure member access methods
        /// <summary>
        /// Gets the property list property for the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IPropertyList GetPropertyList(string name)
        {
            return _data.GetPropertyList(name);
        }
        /// <summary>
        /// Sets the property list property for the given name.
        /// </summary>
        /// <param name="name"></param>
        public IPropertyList SetNewPropertyList(string name)
        {
            return _data.SetNewPropertyList(name);
        }
        /// <summary>
        /// Returns true if the property is a property list.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CanGetPropertyList(string name)
        {
            return _data.CanGetPropertyList(name);
        }
        #endregion

        #region generic getterSetters
        /// <summary>
        /// Returns true if the bag has the given property.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasProperty(string name)
        {
            return _data.HasProperty(name);
        }
        /// <summary>
        /// Clears the property for the given name removing it from the bag.
        /// </summary>
        /// <param name="name"></param>
        public void ClearProperty(string name)
        {
            _data.ClearProperty(name);
        }

        /// <summary>
        /// The names (properties) in this bag.
        /// This will change over time as we add/remove stuff.
        /// </summary>
        public IEnumerable<string> PropertyNames
        {
            get { return _data.PropertyNames; }
        }
        /// <summary>
        /// The numbers of properties in this bag.
        /// </summary>
        public int PropertyCount
        {
            get { return _data.PropertyCount; }
        }
        /// <summary>
        /// Gets the runtime type of the property with the given name such that it can be known at runtime
        /// what one of the Has, Can, Get, Set methods need to be called.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public SSTType GetPropertyType(string name)
        {
            return _data.GetPropertyType(name);
        }
        /// <summary>
        /// Clears all properties from this property map.
        /// </summary>
        public void ClearAll()
        {
            _data.ClearAll();
        }
        /// <summary>
        /// Returns true if the given value is null.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsNull(string name)
        {
            return _data.IsNull(name);
        }
        /// <summary>
        /// Sets the value at the key to null.
        /// </summary>
        /// <param name="name"></param>
        public void SetNull(string name)
        {
            _data.SetNull(name);
        }
        /// <summary>
        /// Indicates whether this copy of the collection can be modified.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _data.IsReadOnly; }
        }

        #endregion

        #region bagenumerable stuff

        public IEnumerator<PropertyMapEntry> GetEnumerator()
        {
            return _data.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Protecteds
        /// <summary>
        /// Protected member variable containing the set of data stored in this bag.
        /// </summary>
        protected IPropertyMap _data;
        /// <summary>
        /// Protected member variable containing the list of SST Mappers that this bag has used in the 
        /// past as well as has been created with.
        /// </summary>
        protected IDictionary<Type, IObjectMapper> _mappers;
        /// <summary>
        /// The root bag in this particular tree.  The stack level is kept on the root so that the whole
        /// tree shares a single value.
        /// </summary>
        protected ObjectMap _root;
        #endregion

        #region Privates

        private int _stackLevel = 0;

        #endregion

    }
}
