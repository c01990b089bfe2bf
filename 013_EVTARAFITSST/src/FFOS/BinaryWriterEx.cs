using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;

namespace EVTARA.FIT.SST.FFOS
{
    /// <summary>
    /// Class that implements BinaryWriter but adds handling for writing null strings.
    /// </summary>
    public class BinaryWriterEx : BinaryWriter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stream"></param>
        public BinaryWriterEx(Stream stream) : base(stream) { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="encoding"></param>
        public BinaryWriterEx(Stream stream, Encoding encoding) : base(stream, encoding) { }

        /// <summary>
        /// Overridden method to write a string including whether it's null first.
        /// </summary>
        /// <param name="value"></param>
        public override void Write(string value)
        {
            Write(value != null);
            if(value != null)
                base.Write(value);
        }
        /// <summary>
        /// Method to write a size struct.
        /// </summary>
        /// <param name="size"></param>
        public virtual void Write(Size size)
        {
            Write(size.Width);
            Write(size.Height);
        }
        /// <summary>
        /// Method to write a version.
        /// </summary>
        /// <param name="version"></param>
        public virtual void Write(Version version)
        {
            Write(version != null);
            if(version != null)
                base.Write(version.ToString());
        }
        /// <summary>
        /// Method to write a DateTime struct.
        /// </summary>
        /// <param name="time"></param>
        public virtual void Write(DateTime time)
        {
            Write(time.ToBinary());
        }
        /// <summary>
        /// Method to write a list of ints.
        /// </summary>
        /// <param name="list"></param>
        public virtual void Write(IList<int> list)
        {
            if (list == null)
            {
                Write(-1);
                return;
            }
            Write(list.Count);
            for (int i = 0; i < list.Count; i++)
                Write(list[i]);
        }
        /// <summary>
        /// Method to write a 2D array of shorts.
        /// </summary>
        /// <param name="array"></param>
        public virtual void Write(short[,] array)
        {
            if (array == null)
            {
                Write(-1);
                return;
            }
            int x = array.GetLength(0), y = array.GetLength(1);
            Write(x);
            Write(y);
            for(int i = 0; i < x; i++)
                for (int j = 0; j < y; j++)
                    Write(array[i, j]);
        }

        /// <summary>
        /// Method that will write an IFASTSerializable object and a null as necessary.
        /// </summary>
        /// <param name="item"></param>
        public virtual void Write(IFASTSerializable item)
        {
            Write(item != null);
            if(item != null)
                item.FASTSerialize(this);
        }

        /// <summary>
        /// Method that will write an object tagging it with the type of object and it's assembly.
        /// </summary>
        /// <param name="item"></param>
        public virtual void WriteObject(object item)
        {
            Write(item != null);
            if (item != null)
            {
                IFASTSerializable finte = (item as IFASTSerializable);
                if (finte != null)
                {
                    Write(true);
                    Write(item.GetType().AssemblyQualifiedName);
                    finte.FASTSerialize(this);
                }
                else
                {
                    Write(false);
                    BinSer.Serialize(this.BaseStream, item);
                }
            }
        }

        private BinaryFormatter BinSer
        {
            get
            {
                if (_binSer == null)
                    _binSer = new BinaryFormatter();
                return _binSer;
            }
        }

        private BinaryFormatter _binSer = null;
    }
}
