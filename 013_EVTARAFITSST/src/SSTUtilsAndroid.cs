using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using System.Collections;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.SST {

    /// <summary>
    /// Methods to read and write SST JSON formats conveniently.  
    /// </summary>
    public static class SSTUtils {

        /// <summary>
        /// Read SST data in JSON format from a file into a PropertyMap.
        /// </summary>
        /// <param name="srcFilePath">The pathname of the source file.</param>
        /// <param name="dest">The destination PropertyMap.</param>
        public static void ReadJSON(String srcFilePath, IPropertyMap dest) {
            // The StreamReader detects the encoding from a byte order mark and otherwise assumes
            // UTF-8.
            using (StreamReader sourceReader = new StreamReader(srcFilePath)) {
                using (JsonTextReader jsonReader = new JsonTextReader(sourceReader)) {
                    DoRead(jsonReader, dest);
                }
            }
        }

        /// <summary>
        /// Read SST data in JSON format from a stream into a PropertyMap.
        /// </summary>
        /// <param name="srcStream">The source stream.</param>
        /// <param name="dest">The destination PropertyMap.</param>
        public static void ReadJSON(Stream srcStream, IPropertyMap dest) {
            // Disposing the StreamReader also closes srcStream, so the caller cannot use the
            // stream after this call.
            using (StreamReader sourceReader = new StreamReader(srcStream)) {
                using (JsonTextReader jsonReader = new JsonTextReader(sourceReader)) {
                    DoRead(jsonReader, dest);
                }
            }
        }

        /// <summary>
        /// Read SST data in JSON format from a string into a PropertyMap.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <param name="dest">The destination PropertyMap.</param>
        public static void ReadJSONString(String json, IPropertyMap dest) {
            using(StringReader sourceReader = new StringReader(json)) {
                using(JsonTextReader jsonReader = new JsonTextReader(sourceReader) ) {
                    DoRead(jsonReader, dest);
                }
            }
        }

        private static void DoRead(JsonTextReader reader, IPropertyMap map) {
            // Walk through the raw JSON and convert to SST
            // Move past the initial START_OBJECT marker.
            if(reader.Read() && reader.TokenType == JsonToken.StartObject) {
                ReadObject(reader, map);
            }
            // Read the rest of the document in case it ends with anything 
            // other than white space or whatever.
            while(reader.Read());
        }

        private static void ReadObject(JsonTextReader reader, IPropertyMap map) {
            // Stays null until the first property name is read. Inside a well-formed object every
            // value token is preceded by a name, so values are never stored under null.
            String currentName = null;
            while(reader.Read()) {
                JsonToken t = reader.TokenType;
                switch(t) {
                    case JsonToken.PropertyName:
                        currentName = (String) reader.Value;
                        break;
                    case JsonToken.Boolean:
                        map.SetBool(currentName, (bool) reader.Value);
                        break;
                    case JsonToken.Integer:
                        // Integers beyond the Int64 range arrive with another value type. They are
                        // only logged, and the property is not set at all.
                        if(reader.ValueType == typeof(int)) {
                            map.SetInt(currentName, (int) reader.Value);
                        } else if(reader.ValueType == typeof(long)) {
                            map.SetLong(currentName, (long) reader.Value);
                        } else {
                            Console.WriteLine("Unexpected type " + reader.ValueType);
                        }
                        break;
                    case JsonToken.Float:
                        map.SetDouble(currentName, (double) reader.Value);
                        break;
                    case JsonToken.String:
                        map.SetString(currentName, (string) reader.Value);
                        break;
                    // Date tokens appear because the reader's default date handling turns ISO-like
                    // strings into DateTime. A written date string therefore reads back as a date,
                    // not a string. Changing the reader to DateTimeOffset handling would make this
                    // cast throw.
                    case JsonToken.Date:
                        DateTime dt = (DateTime) reader.Value;
                        map.SetDate(currentName, dt);
                        break;
                    case JsonToken.StartObject: {
                        IPropertyMap nested = map.SetNewPropertyMap(currentName);
                        // The nested call consumes tokens up to and including its own EndObject.
                        // This loop then continues with the next property of the outer object.
                        ReadObject(reader, nested);
                        break;
                    }
                    // The closing brace of this object ends the recursion level and returns
                    // control to the caller's loop.
                    case JsonToken.EndObject:
                        return;
                    case JsonToken.StartArray: {
                        IPropertyList nestedArray = map.SetNewPropertyList(currentName);
                        ReadArray(reader, nestedArray);
                        break;
                    }
                    case JsonToken.Null:
                        map.SetNull(currentName);
                        break;
                    default:
                        Console.WriteLine("Unexpected token " + reader.TokenType);
                        break;
                }
            }
        }

        private static void ReadArray(JsonTextReader reader, IPropertyList list) {
            while(reader.Read()) {
                JsonToken t = reader.TokenType;
                switch(t) {
                    case JsonToken.Boolean:
                        list.AddBool((bool) reader.Value);
                        break;
                    case JsonToken.Integer:
                        if(reader.ValueType == typeof(int)) {
                            list.AddInt((int) reader.Value);
                        } else if(reader.ValueType == typeof(long)) {
                            list.AddLong((long) reader.Value);
                        } else {
                            Console.WriteLine("Unexpected type " + reader.ValueType);
                        }
                        break;
                    case JsonToken.Float:
                        list.AddDouble((double) reader.Value);
                        break;
                    case JsonToken.String:
                        list.AddString((string) reader.Value);
                        break;
                    case JsonToken.Date:
                        list.AddDate((DateTime) reader.Value);
                        break;
                    case JsonToken.StartObject: {
                        IPropertyMap nested = list.AddNewPropertyMap();
                        ReadObject(reader, nested);
                        break;
                    }
                    case JsonToken.StartArray: {
                        IPropertyList nested = list.AddNewPropertyList();
                        ReadArray(reader, nested);
                        break;
                    }
                    case JsonToken.EndArray:
                        return;
                    case JsonToken.Null:
                        // A JSON null element is stored by appending a placeholder string and then
                        // marking that same slot null. Count - 1 is the index just added, so the
                        // list keeps exactly one slot per array element and later indices stay
                        // aligned with the JSON array.
                        list.AddString("");
                        list.SetNull(list.Count - 1);
                        break;
                    default:
                        Console.WriteLine("Unexpected token " + reader.TokenType);
                        break;
                }
            }
        }

        /// <summary>
        /// Write PropertyMap data to a JSON file.  
        /// </summary>
        /// <param name="src">The source PropertyMap.</param>
        /// <param name="destFilePath">The destination file pathname.</param>
        public static void WriteJSON(IPropertyMap src, String destFilePath) {
            // A bare file name has an empty directory part, and Directory.CreateDirectory rejects
            // an empty path, so creation is skipped. CreateDirectory does nothing when the
            // directory already exists.
            string destDir = Path.GetDirectoryName(destFilePath);
            if(!String.IsNullOrEmpty(destDir)) {
                Directory.CreateDirectory(destDir);
            }
            using(FileStream fs = new FileStream(destFilePath, FileMode.Create)) {
                fs.SetLength(0);
                // Encoding.UTF8 makes the StreamWriter emit a byte order mark at the start of the
                // file.
                using(StreamWriter dest = new StreamWriter(fs, Encoding.UTF8)) {
                    using(JsonTextWriter writer = new JsonTextWriter(dest)) {
                        DoWrite(writer, src, true);
                    }
                }
            }
        }


        /// <summary>
        /// Write PropertyMap data to a StringBuilder in readable JSON format.
        /// </summary>
        /// <param name="src">The source PropertyMap.</param>
        /// <param name="dest">The destination StringBuilder.</param>
        public static void WriteJSON(IPropertyMap src, StringBuilder dest) {
            WriteJSON(src, dest, true);
        }

        /// <summary>
        /// Write PropertyMap data to a StringBuilder.
        /// </summary>
        /// <param name="src">The source PropertyMap.</param>
        /// <param name="dest">The destination StringBuilder.</param>
        /// <param name="readableFormat">True to insert white space between objects for readability; false to trim white space for reduced size.</param>
        public static void WriteJSON(IPropertyMap src, StringBuilder dest, bool readableFormat) {
            // Text is appended after whatever the StringBuilder already holds. Disposing the
            // StringWriter leaves the builder usable.
            using(StringWriter destw = new StringWriter(dest)) {
                using(JsonTextWriter writer = new JsonTextWriter(destw)) {
                    DoWrite(writer, src, readableFormat);
                }
            }
        }


        /// <summary>
        /// Write PropertyList to a StringBuilder.
        /// </summary>
        /// <param name="src">The source PropertyList.</param>
        /// <param name="dest">The destination StringBuilder.</param>
        /// <param name="readableFormat">True to insert white space between objects for readability; false to trim white space for reduced size.</param>
        public static void WriteJSON(IPropertyList src, StringBuilder dest, bool readableFormat) {
            using(StringWriter destw = new StringWriter(dest)) {
                using(JsonTextWriter writer = new JsonTextWriter(destw)) {
                    DoWrite(writer, src, readableFormat);
                }
            }
        }

        private static void DoWrite(JsonTextWriter writer, IPropertyMap map, bool readableFormat) {
            if(readableFormat) {
                // Four-space indentation. The same settings are repeated in the list overload, so
                // the two outputs stay consistent.
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 4;
                writer.IndentChar = ' ';
            } else {
                writer.Formatting = Formatting.None;
            }
            WriteObject(writer, map);
        }

        private static void DoWrite(JsonTextWriter writer, IPropertyList list, bool readableFormat) {
            if(readableFormat) {
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 4;
                writer.IndentChar = ' ';
            } else {
                writer.Formatting = Formatting.None;
            }
            WriteArray(writer, list);
        }

        private static void WriteObject(JsonTextWriter writer, IPropertyMap map) {
            writer.WriteStartObject();
            // Properties are written in the order PropertyNames yields them.
            foreach(string propName in map.PropertyNames) {
                writer.WritePropertyName(propName);
                SSTType type = map.GetPropertyType(propName);
                switch(type) {
                    // Unknown values are written as null, so they read back as Null and the
                    // original value is lost.
                    case SSTType.Unknown:
                    case SSTType.Null:
                        writer.WriteNull();
                        break;
                    case SSTType.Boolean:
                        writer.WriteValue(map.GetBool(propName));
                        break;
                    case SSTType.Int32:
                        writer.WriteValue(map.GetInt(propName));
                        break;
                    case SSTType.Double:
                        // Json.NET writes whole-valued doubles with a decimal point, for example
                        // 1.0, so they read back as Float tokens and stay Double.
                        writer.WriteValue(map.GetDouble(propName));
                        break;
                    case SSTType.Int64:
                        writer.WriteValue(map.GetLong(propName));
                        break;
                    case SSTType.String:
                        writer.WriteValue(map.GetString(propName));
                        break;
                    case SSTType.DateTime:
                        writer.WriteValue(map.GetDate(propName));
                        break;
                    // Binary data is written as a Base64 string. Reading it back produces a String
                    // property, not Binary; ConvertSimpleType can turn it back into bytes.
                    case SSTType.Binary: {
                        byte[] ba = map.GetBinary(propName);
                        writer.WriteValue(Convert.ToBase64String(ba));
                        break;
                    }
                    case SSTType.PropertyMap: {
                        IPropertyMap nested = map.GetPropertyMap(propName);
                        WriteObject(writer, nested);
                        break;
                    }
                    case SSTType.PropertyList: {
                        IPropertyList nested = map.GetPropertyList(propName);
                        WriteArray(writer, nested);
                        break;
                    }
                }
            }
            writer.WriteEndObject();
        }

        private static void WriteArray(JsonTextWriter writer, IPropertyList list) {
            writer.WriteStartArray();
            for(int i = 0; i < list.Count; i++) {
                SSTType type = list.GetPropertyType(i);
                switch(type) {
                    case SSTType.Unknown:
                    case SSTType.Null:
                        writer.WriteNull();
                        break;
                    case SSTType.Boolean:
                        writer.WriteValue(list.GetBool(i));
                        break;
                    case SSTType.Int32:
                        writer.WriteValue(list.GetInt(i));
                        break;
                    case SSTType.Double:
                        writer.WriteValue(list.GetDouble(i));
                        break;
                    case SSTType.Int64:
                        writer.WriteValue(list.GetLong(i));
                        break;
                    case SSTType.String:
                        writer.WriteValue(list.GetString(i));
                        break;
                    case SSTType.DateTime:
                        writer.WriteValue(list.GetDate(i));
                        break;
                    case SSTType.Binary: {
                        byte[] ba = list.GetBinary(i);
                        writer.WriteValue(Convert.ToBase64String(ba));
                        break;
                    }
                    case SSTType.PropertyMap: {
                        IPropertyMap nested = list.GetPropertyMap(i);
                        WriteObject(writer, nested);
                        break;
                    }
                    case SSTType.PropertyList: {
                        IPropertyList nested = list.GetPropertyList(i);
                        WriteArray(writer, nested);
                        break;
                    }
                }
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Deep copy the contents of the source PropertyMap to the destination PropertyMap, replacing all previous 
        /// contents in the destination.   
        /// </summary>
        /// <param name="src">The source PropertyMap.</param>
        /// <param name="dest">The destination PropertyMap.</param>
        public static void Copy(IPropertyMap src, IPropertyMap dest) {
            DoCopy(src, dest, true);
        }

        /// <summary>
        /// Deep copy the contents of the source PropertyMap to the destination PropertyMap, merged with the 
        /// existing contents of the destination.   
        /// </summary>
        /// <param name="src">The source PropertyMap.</param>
        /// <param name="dest">The destination PropertyMap.</param>
        public static void Merge(IPropertyMap src, IPropertyMap dest) {
            DoCopy(src, dest, false);
        }

        private static void DoCopy(IPropertyMap src, IPropertyMap dest, bool clearDest) {
            if(clearDest) {
                // Copy empties the destination first. Merge keeps existing keys and overwrites
                // only those present in the source.
                dest.ClearAll();
            }
            foreach(PropertyMapEntry entry in src) {
                string name = entry.Name;
                Object value = entry.Value;
                switch(entry.Type) {
                    case SSTType.Null:
                        dest.SetNull(name);
                        break;
                    case SSTType.Boolean:
                        dest.SetBool(name, (bool)value);
                        break;
                    case SSTType.Int32:
                        dest.SetInt(name, (int)value);
                        break;
                    case SSTType.Double:
                        dest.SetDouble(name, (double)value);
                        break;
                    case SSTType.Int64:
                        dest.SetLong(name, (long)value);
                        break;
                    case SSTType.String:
                        dest.SetString(name, (string)value);
                        break;
                    case SSTType.DateTime:
                        // Copying requires a DateTime entry to hold a DateTimeOffset. A
                        // System.DateTime value, which GetSSTType also classifies as DateTime,
                        // makes this cast throw InvalidCastException.
                        dest.SetDate(name, (DateTimeOffset)value);
                        break;
                    case SSTType.Binary:
                        dest.SetBinary(name, (byte[])value);
                        break;
                    case SSTType.PropertyMap: {
                            // When merging, an existing nested map is reused so its keys combine
                            // recursively with the source's keys. When copying, or when nothing is
                            // stored under the name, a fresh map replaces whatever was there.
                            IPropertyMap nested = dest.GetPropertyMap(name);
                            if(clearDest || nested == null) {
                                nested = dest.SetNewPropertyMap(name);
                            }
                            DoCopy((IPropertyMap)value, nested, clearDest);
                        }
                        break;
                    case SSTType.PropertyList: {
                            // When merging, source elements are appended to an existing nested
                            // list rather than replacing it. When copying, the list is recreated
                            // empty.
                            IPropertyList nested = dest.GetPropertyList(name);
                            if(clearDest || nested == null) {
                                nested = dest.SetNewPropertyList(name);
                            }
                            DoCopy((IPropertyList)value, nested, clearDest);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Deep copy the contents of the source PropertyList to the destination PropertyList, replacing all previous 
        /// contents in the destination.   
        /// </summary>
        /// <param name="src">The source PropertyList.</param>
        /// <param name="dest">The destination PropertyList.</param>
        public static void Copy(IPropertyList src, IPropertyList dest) {
            DoCopy(src, dest, true);
        }

        /// <summary>
        /// Deep copy the contents of the source PropertyList to the destination PropertyList, appended to the 
        /// existing contents of the destination.   
        /// </summary>
        /// <param name="src">The source PropertyList.</param>
        /// <param name="dest">The destination PropertyList.</param>
        public static void Merge(IPropertyList src, IPropertyList dest) {
            DoCopy(src, dest, false);
        }

        private static void DoCopy(IPropertyList src, IPropertyList dest, bool clearDest) {
            if(clearDest) {
                dest.Clear();
            }
            foreach(PropertyListEntry entry in src) {
                Object value = entry.Value;
                switch(entry.Type) {
                    case SSTType.Null:
                        // Null entries are copied the same way the JSON reader stores them: a
                        // placeholder is appended, then the last slot (Count - 1) is marked null,
                        // so positions match the source list one for one.
                        dest.AddString("");
                        dest.SetNull(dest.Count - 1);
                        break;
                    case SSTType.Boolean:
                        dest.AddBool((bool)value);
                        break;
                    case SSTType.Int32:
                        dest.AddInt((int)value);
                        break;
                    case SSTType.Double:
                        dest.AddDouble((double)value);
                        break;
                    case SSTType.Int64:
                        dest.AddLong((long)value);
                        break;
                    case SSTType.String:
                        dest.AddString((string)value);
                        break;
                    case SSTType.DateTime:
                        dest.AddDate((DateTimeOffset)value);
                        break;
                    case SSTType.Binary:
                        dest.AddBinary((byte[])value);
                        break;
                    case SSTType.PropertyMap: {
                            // List entries are always appended as fresh containers, so clearDest
                            // only affects deeper levels, where the new container starts empty
                            // anyway.
                            IPropertyMap nested = dest.AddNewPropertyMap();
                            DoCopy((IPropertyMap)value, nested, clearDest);
                        }
                        break;
                    case SSTType.PropertyList: {
                            IPropertyList nested = dest.AddNewPropertyList();
                            DoCopy((IPropertyList)value, nested, clearDest);
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Determine the SST type of an object
        /// </summary>
        /// <param name="o">The object</param>
        /// <returns>The type of the object in terms of the SST type system</returns>
        public static SSTType GetSSTType(Object o) {
            // Checked first because GetType below cannot be called on null.
            if(o == null) {
                return SSTType.Null;
            }
            // DateTimeOffset and byte[] have TypeCode.Object, so they must be recognised before
            // the TypeCode switch.
            if(o is DateTimeOffset) {
                return SSTType.DateTime;
            }
            if(o is byte[]) {
                return SSTType.Binary;
            }
            // Maps are tested before lists, and both before the TypeCode switch, because these
            // types, DateTimeOffset and byte[] all have TypeCode.Object. Through array covariance
            // a string[] is an IList<Object> and counts as a PropertyList, while a List<int> is
            // not and falls to Unknown.
            if(o is IPropertyMap || o is IDictionary<String, Object>) {
                return SSTType.PropertyMap;
            }
            if(o is IPropertyList || o is IList<Object>) {
                return SSTType.PropertyList;
            }
            // An enum reports its underlying type code, so an int-based enum maps to Int32. Float,
            // decimal and short map to Unknown.
            TypeCode tc = Type.GetTypeCode(o.GetType());
            switch(tc) {
                case TypeCode.Boolean:
                    return SSTType.Boolean;
                case TypeCode.Double:
                    return SSTType.Double;
                case TypeCode.Int32:
                    return SSTType.Int32;
                case TypeCode.Int64:
                    return SSTType.Int64;
                case TypeCode.String:
                    return SSTType.String;
                case TypeCode.DateTime:
                    return SSTType.DateTime;
                default:
                    return SSTType.Unknown;
            }
        }

        /// <summary>
        /// Determine the SST type corresponding to a .NET type
        /// </summary>
        /// <param name="type">The type to be mapped to SSTType</param>
        /// <returns>The type of the object in terms of the SST type system</returns>
        public static SSTType GetSSTType(System.Type type) {
            // Unlike the object overload, which maps null to Null, a null type maps to Unknown.
            if(type == null) {
                return SSTType.Unknown;
            }
            if(type == typeof(DateTimeOffset)) {
                return SSTType.DateTime;
            }
            if(type == typeof(byte[])) {
                return SSTType.Binary;
            }
            // Checks assignability, so any class implementing these interfaces counts. For
            // example, typeof(string[]) maps to PropertyList through array covariance.
            if(typeof(IPropertyMap).IsAssignableFrom(type) || typeof(IDictionary<String, Object>).IsAssignableFrom(type)) {
                return SSTType.PropertyMap;
            }
            if(typeof(IPropertyList).IsAssignableFrom(type) || typeof(IList<Object>).IsAssignableFrom(type)) {
                return SSTType.PropertyList;
            }
            TypeCode tc = System.Type.GetTypeCode(type);
            switch(tc) {
                case TypeCode.Boolean:
                    return SSTType.Boolean;
                case TypeCode.Double:
                    return SSTType.Double;
                case TypeCode.Int32:
                    return SSTType.Int32;
                case TypeCode.Int64:
                    return SSTType.Int64;
                case TypeCode.String:
                    return SSTType.String;
                case TypeCode.DateTime:
                    return SSTType.DateTime;
                default:
                    return SSTType.Unknown;
            }
        }

        /// <summary>
        /// Is the object a numeric type?
        /// </summary>
        /// <param name="value">The object to test</param>
        /// <returns>True if the value's real type is a numeric type like int, long, or double</returns>
        public static bool IsNumber(Object value) {
            if(value == null) {
                return false;
            }
            Type t = value.GetType();
            return IsNumberType(t);
        }

        /// <summary>
        /// Does the type correspond to a numeric type?
        /// </summary>
        /// <param name="t">The type</param>
        /// <returns>True if the type corresponds to a numeric type like int, long, or double</returns>
        public static bool IsNumberType(Type t) {
            // A null type gives TypeCode.Empty and returns false. Enums count as numbers because
            // their type code is the underlying integer type.
            TypeCode tc = Type.GetTypeCode(t);
            switch(tc) {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the property type is a numeric property type
        /// </summary>
        /// <param name="propertyType">The SST type to test</param>
        /// <returns>True if the type is numeric; false otherwise</returns>
        public static bool IsNumberType(SSTType propertyType) {
            switch(propertyType) {
                case SSTType.Int32:
                case SSTType.Int64:
                case SSTType.Double:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the given value is a simple type that can easily be serialized to JSON.
        /// </summary>
        /// <param name="value">The value to test</param>
        /// <returns>True if the value is a simple type; false if complex</returns>
        public static bool IsSimpleType(Object value) {
            SSTType type = SSTUtils.GetSSTType(value);
            return IsSimpleType(type);
        }

        /// <summary>
        /// Determines if the given type is a simple type that can easily be serialized to JSON.
        /// </summary>
        /// <param name="type">The type to test</param>
        /// <returns>True if the type is a simple type; false if complex</returns>
        public static bool IsSimpleType(SSTType type) {
            switch(type) {
                case SSTType.Boolean:
                case SSTType.Double:
                case SSTType.Int32:
                case SSTType.Int64:
                case SSTType.String:
                case SSTType.DateTime:
                case SSTType.Binary:
                // Null counts as simple, while Unknown does not, so a value of an unrecognised
                // type is treated as complex.
                case SSTType.Null:
                    return true;
                case SSTType.PropertyMap:
                case SSTType.PropertyList:
                    return false;
                case SSTType.Unknown:
                default:
                    return false;
            }
        }


        /// <summary>
        /// Converts a simple value to the selected simple target type, or null if value cannot be converted 
        /// to the desired type.
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <param name="targetType">The target SST type to convert to</param>
        /// <returns>A converted value of the desired target type, or null if value cannot be converted 
        /// to the desired type.</returns>
        public static Object ConvertSimpleType(Object value, SSTType targetType) {
            Object rv = null;
            switch(targetType) {
                case SSTType.Boolean:
                    // A null value counts as a simple type here, and Convert maps null to a
                    // default rather than throwing. A null input therefore yields false, 0, 0.0 or
                    // an empty string for these targets, not null. Binary input is excluded
                    // because it has no numeric or boolean meaning.
                    if(IsSimpleType(value) && !(value is byte[])) {
                        try {
                           rv = Convert.ToBoolean(value);
                        } catch {
                            return null;
                        }
                    }
                    break;
                case SSTType.Int32:
                    if(IsSimpleType(value) && !(value is byte[])) {
                        try {
                            // Convert.ToInt32 rounds a double to the nearest even integer, so 2.5
                            // gives 2 and 3.5 gives 4. Values outside the Int32 range, unparsable
                            // strings and types without IConvertible (such as DateTimeOffset)
                            // throw, and the method then returns null.
                            rv = Convert.ToInt32(value);
                        } catch {
                            return null;
                        }
                    }
                    break;
                case SSTType.Double:
                    if(IsSimpleType(value) && !(value is byte[])) {
                        try {
                            rv = Convert.ToDouble(value);
                        } catch {
                            return null;
                        }
                    }
                    break;
                case SSTType.Int64:
                    if(IsSimpleType(value) && !(value is byte[])) {
                        try {
                            rv = Convert.ToInt64(value);
                        } catch {
                            return null;
                        }
                    }
                    break;
                case SSTType.String:
                    if(IsSimpleType(value)) {
                        if(value is byte[]) {
                            return Convert.ToBase64String((byte[]) value);
                        } else {
                            try {
                                // Convert.ToString formats numbers with the current culture, so
                                // 1.5 may become "1,5" on some systems.
                                rv = Convert.ToString(value);
                            } catch {
                                return null;
                            }
                        }
                    }
                    break;
                case SSTType.DateTime:
                    // Only a DateTimeOffset or a parsable string converts. Any other input,
                    // including a System.DateTime, falls through and returns null.
                    if(value is DateTimeOffset) {
                        return value;
                    }
                    if(value is String) {
                        try {
                            // The string is parsed with the current culture, so the same text can
                            // parse differently, or fail, on machines with different regional
                            // settings.
                            rv = DateTimeOffset.Parse((String)value);
                        } catch {
                            return null;
                        }
                    }
                    break;
                case SSTType.Binary:
                    if(value is byte[]) {
                        return value;
                    }
                    if(value is String) {
                        try {
                            rv = Convert.FromBase64String((String) value);
                        } catch {
                            return null;
                        }
                    }
                    break;
            }
            // PropertyMap, PropertyList, Null and Unknown targets reach this point with rv still
            // null, so they always yield null.
            return rv;
        }


        /// <summary>
        /// Convenience method to convert the map to a JSON string.
        /// </summary>
        /// <param name="map">The PropertyMap to serialize.</param>
        /// <param name="humanReadable">True to create readable JSON with white space; false to create a trimmed JSON string.</param>
        /// <returns>A string containing the JSON representation of the map.</returns>
        public static String ToJSONString(this IPropertyMap map, bool humanReadable) {
            StringBuilder sb = new StringBuilder();
            // Reuses the StringBuilder overload, so the formatting rules match WriteJSON exactly.
            SSTUtils.WriteJSON(map, sb, humanReadable);
            return sb.ToString();
        }

        /// <summary>
        /// Convenience method to convert the PropertyList to a JSON string.
        /// </summary>
        /// <param name="list">The PropertyList to serialize.</param>
        /// <param name="humanReadable">True to create readable JSON with white space; false to create a trimmed JSON string.</param>
        /// <returns>A string containing the JSON representation of the list.</returns>
        public static String ToJSONString(this IPropertyList list, bool humanReadable) {
            StringBuilder sb = new StringBuilder();
            SSTUtils.WriteJSON(list, sb, humanReadable);
            return sb.ToString();
        }
        
    }




    /// <summary>
    /// An object that converts underlying Java library objects to a simpler IPropertyMap/IPropertyList representation.
    /// </summary>
    public abstract class UnderlyingTypeConverter {
        /// <summary>
        /// Convert the underlying Java object to its counterpart IPropertyMap/IPropertyList representation
        /// </summary>
        /// <param name="value">The Java object value</param>
        /// <returns>The corresponding IPropertyMap/IPropertyList representation of the Java object</returns>
        public abstract Object ToUnderlyingType(Object value);
        /// <summary>
        /// Convert the value from an IPropertyMap/IPropertyList representation to its underlying Java object.
        /// </summary>
        /// <param name="value">The IPropertyMap/IPropertyList value</param>
        /// <param name="targetType">The desired target type</param>
        /// <returns>The corresponding Java object representation</returns>
        public abstract Object FromUnderlyingType(Object value, Type targetType);
        /// <summary>
        /// Returns true if the given object value can be converted to an object of the given target type.
        /// </summary>
        /// <param name="value">The object to be converted</param>
        /// <param name="targetType">The type of object desired</param>
        /// <returns>True if the object can be converted; false if not</returns>
        public abstract bool CanGetFromUnderlyingType(Object value, Type targetType);

        /// <summary>
        /// Returns an existing object of the given type for the specified key if it exists in the cache; otherwise null.
        /// </summary>
        /// <typeparam name="T">The type of cached value to search for</typeparam>
        /// <param name="wrappee">The key used to locate the value</param>
        /// <returns>The cached object found, or null</returns>
        protected virtual T TryGetCachedWrapper<T>(object wrappee) where T : class {
            // Only one cache type supported, so ignore the type T
            Object o;
            // TryGetValue leaves o null when the key is absent. The "as" cast also yields null
            // when the cached object is not a T.
            _cachedWrappers.TryGetValue(wrappee, out o);
            return o as T;
        }

        /// <summary>
        /// Wrapper cache to avoid creating extra wrappers when converting from Java object to PropertyList.
        /// </summary>
        protected IDictionary<Object, Object> _cachedWrappers = new WeakReferenceDictionary<Object, Object>();
    }

}
