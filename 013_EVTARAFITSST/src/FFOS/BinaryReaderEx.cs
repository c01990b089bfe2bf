/*
 * Reads a binary format where each nullable value starts with a boolean presence flag; false means
 * null and nothing more is read. Objects either rebuild themselves through a constructor that
 * takes this reader, or are read by a shared BinaryFormatter straight from the base stream. Reads
 * must follow the writer's order exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.SST.FFOS
{
    public class BinaryReaderEx : BinaryReader
    {
        public BinaryReaderEx(Stream stream) : base(stream) { }
        public BinaryReaderEx(Stream stream, Encoding encoding) : base(stream, encoding) { }

        public override string ReadString()
        {
            // The flag comes first, then the length-prefixed string. ReadObject reads its type
            // name through this override, so the name carries its own flag.
            if(ReadBoolean())
                return base.ReadString();
            return null;
        }
        public virtual Size ReadSize()
        {
            return new Size(ReadInt32(), ReadInt32());
        }
        public virtual Version ReadVersion()
        {
            if (ReadBoolean())
                return new Version(base.ReadString());
            return null;
        }
        public virtual DateTime ReadDateTime()
        {
            return DateTime.FromBinary(ReadInt64());
        }
        public virtual bool ReadList(IList<int> list)
        {
            int count = ReadInt32();
            // A negative count returns false and leaves the list untouched. Items are appended
            // after any existing entries.
            if (count < 0)
                return false;
            for (int i = 0; i < count; i++)
                list.Add(ReadInt32());
            return true;
        }
        public virtual short[,] Read2DInt16Array()
        {
            int x = ReadInt32();
            // A negative first dimension means null, and no second dimension is read. Values come
            // row by row: a 2x3 array reads six Int16s, with j varying fastest.
            if (x < 0)
                return null;
            int y = ReadInt32();
            short[,] array = new short[x, y];
            for (int i = 0; i < x; i++)
                for (int j = 0; j < y; j++)
                    array[i, j] = ReadInt16();
            return array;
        }
        public virtual T ReadSerializable<T>() where T : IFASTSerializable
        {
            if(ReadBoolean())
                return (T)Activator.CreateInstance(typeof(T), this);
            return default(T);
        }

        public virtual object ReadObject()
        {
            if (ReadBoolean())
            {
                // A second flag chooses between a named self-reading type and the BinaryFormatter.
                if(ReadBoolean())
                {
                    string typeName = ReadString();
                    Type type = System.Type.GetType(typeName);
                    if (type == null || !typeof(IFASTSerializable).IsAssignableFrom(type))
                        throw new SerializationException(String.Format("The type {0} does not read itself from the stream.", typeName));
                    return Activator.CreateInstance(type,this);
                }
                return BinSer.Deserialize(this.BaseStream);
            }
            return null;
        }

        private BinaryFormatter BinSer{
            get
            {
                // Created once per reader and reused. The mapped binder resolves the serialized
                // type names.
                if (_binSer == null)
                    _binSer = new BinaryFormatter() { Binder = new MappedSerializationBinder() };
                return _binSer;
            }
        }

        private BinaryFormatter _binSer = null;
    }
}
