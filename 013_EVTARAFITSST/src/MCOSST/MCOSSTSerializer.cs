using System;
using System.IO;
using EVTARA.FIT.SST;
using EVTARA.FIT.DotNetCommons;
using System.IO.Compression;
using System.Text;
using System.Collections.Generic;

namespace EVTARA.FIT.SST.MCOSST {

    /// <summary>
    /// Generic exception class for MCO SST serializer exceptions.
    /// </summary>
    public class MCOSSTException : Exception {
        public MCOSSTException(String message, Exception cause) : base(message, cause) {
        }

        public MCOSSTException(String message) : base(message) { }

        public MCOSSTException() { }
    }

    /// <summary>
    /// Reads and writes structures from/to the BSee Mobile App format.
    /// 
    /// To write:
    ///  * Call Serialize() to serialize a root object.
    ///  * Then call one of the Get...() data access methods to obtain the data.
    /// 
    /// To read:
    ///  * Call one of the Set...() methods to set the source SST data.
    ///  * Then call Deserialize() to obtain the root object.
    /// </summary>
    public class MCOSSTSerializer {

        private bool _serializationReady;
        private bool _deserializationReady;
        private IPropertyMap _data;

        /// <summary>
        /// Serialize an object into SST format to the PropertyMap data.  Call GetData() to retrieve the 
        /// resulting PropertyMap.
        /// </summary>
        /// <param name="obj">The object to serialize</param>
        /// <exception cref="MCOSSTException">Thrown if an error occurs while processing</exception>
        public void Serialize(Object obj) {
            Serialize(obj, null);
        }
        /// <summary>
        /// Serialize an object into SST format to the PropertyMap data, optionally using the specified object mappers.
        /// Call GetData() to retrieve the resulting PropertyMap.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="mappers">An optional dictionary of object mappers to use when serializing, indexed by class.</param>
        /// <exception cref="MCOSSTException">Thrown if an error occurs while processing.</exception>
        public void Serialize(object obj, IDictionary<Type, IObjectMapper> mappers) {
            if(obj == null) {
                throw new ArgumentNullException("obj");
            }
            _data = new PropertyMap();
            ObjectMap om = new ObjectMap(_data, mappers);
            om.SetRootObject(obj);

            _serializationReady = true;
            _deserializationReady = false;
        }

        /// <summary>
        /// Return the PropertyMap data representing the data serialized in the last call to Serialize() or the last
        /// call to one of the SetRawJSON/Data/setCompressedBaes64JSON methods.
        /// </summary>
        public IPropertyMap GetData() {
            return _data;
        }

        /// <summary>
        /// Get a string containing JSON representation of the SST, optionally with spacing to make the format easier to read.
        /// </summary>
        /// <param name="readableFormat">True to format the data to be readable by humans, false to compress the data to minimize the size.</param>
        /// <returns>A string containing JSON representation of the data serialized in the last call to Serialize().</returns>
        /// <exception cref="InvalidOperationException">If the data is not ready to be serialized since Serialize() was not last 
        /// called to serialize data.</exception>
        public String GetRawJSON(bool readableFormat) {
            if (!_serializationReady) {
                throw new InvalidOperationException("Object not serialized. Must first call Serialize().");
            }

            StringBuilder sb = new StringBuilder();
            SSTUtils.WriteJSON(_data, sb, readableFormat);

            return sb.ToString();
        }

        /// <summary>
        /// Get a compressed Base-64 encoded string representing the SST format serialized.
        /// 
        /// The SST serialized by the most recent call to Serialize() is converted to JSON, compressed using gzip
        /// and then converted to Base-64.
        /// </summary>
        /// <returns>A compressed Base-64 encoded string representing the SST format serialized</returns>
        /// <exception cref="InvalidOperationException">If the data is not ready to be serialized since Serialize() was not last 
        /// called to serialize data.</exception>
        public String GetCompressedBase64JSON() {
            if(!_serializationReady) {
                throw new InvalidOperationException("Object not serialized. Must first call Serialize().");
            }

            String JSON = GetRawJSON(false);

            byte[] rawBytes = Encoding.UTF8.GetBytes(JSON);
            MemoryStream outputStream = new MemoryStream();
            using(GZipStream gzipStream = new GZipStream(outputStream, CompressionMode.Compress, true)) {
                gzipStream.Write(rawBytes, 0, rawBytes.Length);
            }

            byte[] compressedBytes = outputStream.ToArray();

            // Now Base-64 encode the compressed string
            String nodeConfigString = Convert.ToBase64String(compressedBytes);
            return nodeConfigString;
        }


        /// <summary>
        /// Set the raw JSON this object will use to deserialize objects served up in the Deserialize() methods.
        /// </summary>
        /// <param name="json">The source JSON</param>
        public void SetRawJSON(string json) {
            _data = new PropertyMap();
            SSTUtils.ReadJSONString(json, _data);
            _deserializationReady = true;
            _serializationReady = false;
        }

        /// <summary>
        /// Set the PropertyMap this object will use to deserialize objects served up in the Deserialize() methods.
        /// </summary>
        /// <param name="data">The source PropertyMap</param>
        public void SetData(IPropertyMap data) {
            _data = data;
            _deserializationReady = true;
            _serializationReady = false;
        }

        /// <summary>
        /// Set the compressed Base-64 encoded JSON source that this object will use to deserialize objects served up in 
        /// the Deserialize() methods.
        /// </summary>
        /// <param name="base64">The compressed Base-64 encoded source</param>
        public void SetCompressedBase64JSON(string base64) {
            MemoryStream inputMemoryStream = new MemoryStream(Convert.FromBase64String(base64));
            MemoryStream outputMemoryStream = new MemoryStream();
            using(GZipStream inputGzipStream = new GZipStream(inputMemoryStream, CompressionMode.Decompress)) {
                // Read 4kB at a time
                byte[] buffer = new byte[4096];
                int bytesRead = 0;
                do {
                    bytesRead = inputGzipStream.Read(buffer, 0, 4096);
                    if(bytesRead > 0) {
                        outputMemoryStream.Write(buffer, 0, bytesRead);
                    }
                } while(bytesRead > 0);
            }

            // The outputMemoryStream now contains the raw JSON data
            String json = Encoding.UTF8.GetString(outputMemoryStream.ToArray());
            SetRawJSON(json);
        }

        /// <summary>
        /// Deserialize the object that was last set on the serializer by calling SetRawJSON, SetData, or SetCompressedBase64JSON.
        /// </summary>
        /// <typeparam name="T">The desired object type</typeparam>
        /// <returns>An object of type T with the data deserialized from the source</returns>
        /// <exception cref="InvalidOperationException">Thrown if no source SST data is set on this instance</exception>
        public T Deserialize<T>() {
            return this.Deserialize<T>(null);
        }

        /// <summary>
        /// Deserialize the object that was last set on the serializer by calling SetRawJSON, SetData, or SetCompressedBase64JSON.
        /// </summary>
        /// <typeparam name="T">The desired object type</typeparam>
        /// <param name="mappers">An optional dictionary of object mappers to use when serializing, indexed by class.</param>
        /// <returns>An object of type T with the data deserialized from the source</returns>
        /// <exception cref="InvalidOperationException">Thrown if no source SST data is set on this instance</exception>
        public T Deserialize<T>(IDictionary<Type, IObjectMapper> mappers) {
            if(!_deserializationReady) {
                throw new InvalidOperationException("Source not set. Must first call SetRawJSON() or SetCompressedBase64().");
            }
            ObjectMap om = new ObjectMap(_data, mappers);
            return om.GetRootObject<T>();
        }

    }

}
