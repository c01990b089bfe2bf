/*
 * A BinaryWriter that produces the layout ProfileStreamReader expects: strings with an Int32
 * character count followed by UTF-16 bytes, and property bags as a count followed by name and
 * variant pairs in fixed 16-byte slots.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Profiles
{
    public class ProfileStreamWriter : BinaryWriter
    {
        public ProfileStreamWriter(Stream output)
            : base(output)
        {
        }

        public override void Write(string value)
        {
            // A null string is written as count 0 and reads back as an empty string, not null.
            if (value != null)
            {
                byte[] encodedVal = Encoding.Unicode.GetBytes(value);
                // UTF-16 uses 2 bytes per code unit, so halving the byte length gives the
                // character count the reader doubles again.
                base.Write((encodedVal.Length / 2));
                base.Write(encodedVal);
            }
            else
            {
                base.Write((0));
            }
        }

        public void Write(IPropertyBag propBag)
        {
            // The count goes first because the reader loops exactly that many times over the
            // entries that follow.
            base.Write(propBag.PropertyCount);
            foreach (string propertyName in propBag.PropertyNames)
            {
                // This calls the override above, so the name gets the length-prefixed UTF-16 form
                // ReadString expects.
                Write(propertyName);
                WriteVariant(propBag.Get(propertyName));
            }
        }

        /// <summary>
        /// Picks the variant tag from the runtime type code and fills the value so every slot is 8
        /// header bytes plus 8 value bytes. Null is written as VT_EMPTY and reads back as null.
        /// Types with no case, such as decimal or DateTime, throw.
        /// </summary>
        private void WriteVariant(object value)
        {
            if (value == null)
            {
                WriteHeader(VarEnum.VT_EMPTY);
                WriteZeros(8);
                return;
            }

            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Boolean:
                    WriteHeader(VarEnum.VT_BOOL);
                    base.Write((short)((bool)value ? 1 : 0));
                    WriteZeros(6);
                    break;
                case TypeCode.Byte:
                    WriteHeader(VarEnum.VT_UI1);
                    base.Write((byte)value);
                    WriteZeros(7);
                    break;
                case TypeCode.Char:
                    // A char is stored as VT_I2, so it reads back as a short, not a char.
                    WriteHeader(VarEnum.VT_I2);
                    base.Write((short)(char)value);
                    WriteZeros(6);
                    break;
                case TypeCode.Double:
                    WriteHeader(VarEnum.VT_R8);
                    base.Write((double)value);
                    break;
                case TypeCode.Int16:
                    WriteHeader(VarEnum.VT_I2);
                    base.Write((short)value);
                    WriteZeros(6);
                    break;
                case TypeCode.Int32:
                    WriteHeader(VarEnum.VT_I4);
                    base.Write((int)value);
                    WriteZeros(4);
                    break;
                case TypeCode.Int64:
                    WriteHeader(VarEnum.VT_I8);
                    base.Write((long)value);
                    break;
                case TypeCode.SByte:
                    WriteHeader(VarEnum.VT_I1);
                    base.Write((sbyte)value);
                    WriteZeros(7);
                    break;
                case TypeCode.Single:
                    WriteHeader(VarEnum.VT_R4);
                    base.Write((float)value);
                    WriteZeros(4);
                    break;
                case TypeCode.String:
                    WriteHeader(VarEnum.VT_BSTR);
                    // The value area stays zero and the length-prefixed text follows the slot,
                    // matching the reader's skip of 8 bytes before ReadString.
                    WriteZeros(8);
                    Write((string)value);
                    break;
                case TypeCode.UInt16:
                    WriteHeader(VarEnum.VT_UI2);
                    base.Write((ushort)value);
                    WriteZeros(6);
                    break;
                case TypeCode.UInt32:
                    WriteHeader(VarEnum.VT_UI4);
                    base.Write((uint)value);
                    WriteZeros(4);
                    break;
                case TypeCode.UInt64:
                    WriteHeader(VarEnum.VT_UI8);
                    base.Write((ulong)value);
                    break;
                default:
                    throw new IOException("Cannot write property bag. Unsupported variant type: " + value.GetType());
            }
        }

        /// <summary>
        /// Writes 2 type bytes and 6 zero bytes, the 8 bytes the reader consumes as one Int16 and
        /// three padding Int16 values.
        /// </summary>
        private void WriteHeader(VarEnum varType)
        {
            base.Write((short)varType);
            WriteZeros(6);
        }

        // Writes a specified number of zero values to the given binary writer
        public void WriteZeros(int count)
        {
            // A count of 0 writes nothing, and a negative count makes the array allocation throw.
            var zeros = new byte[count];
            base.Write(zeros);
        }
    }
}
