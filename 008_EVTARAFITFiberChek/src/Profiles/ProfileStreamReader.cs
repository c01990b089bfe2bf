/*
 * A BinaryReader for the profile binary format. Strings are an Int32 character count followed by
 * UTF-16 little-endian bytes. Circle overlays are copied through as raw bytes. Property bags are
 * read as name and 16-byte variant pairs. Reads must happen in the same order as the matching
 * ProfileStreamWriter calls, because nothing in the stream marks where a field begins.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.FiberChek.Profiles
{
    public class ProfileStreamReader : BinaryReader
    {
        /// <summary>
        /// The only non-empty overlay class id ReadCircleOverlay accepts.
        /// </summary>
        public static readonly Guid CircleOverlayCLSID = new Guid("cec08100-a391-41c1-8fb8-d300572684fd");

        public ProfileStreamReader(Stream input)
            : base(input)
        {
        }

        public ProfileStreamReader(Stream input, Encoding encoding)
            : base(input, encoding)
        {
        }

        public override string ReadString()
        {
            // The prefix counts characters rather than bytes. For "ab" the count is 2, so 4 bytes
            // are read, and a count of 0 gives an empty string.
            int charCount = ReadInt32();
            byte[] encodedVal = ReadBytes(charCount * 2);
            return Encoding.Unicode.GetString(encodedVal);
        }

        public Guid ReadGuid()
        {
            // Uses the byte order that Guid.ToByteArray produces, so ids written that way read
            // back unchanged.
            return new Guid(ReadBytes(16));
        }

        public byte[] ReadCircleOverlay()
        {
            // The bytes are stored again as read, not parsed, so callers get a copy of the overlay
            // block.
            MemoryStream circleOverlayData = new MemoryStream();

            // Write the circle overlay CLSID
            Guid clsid = ReadGuid();
            circleOverlayData.Write(clsid.ToByteArray(), 0, 16);

            // Write circle overlay data, depending on file format and object type
            if (clsid != Guid.Empty)
            {
                if (clsid != CircleOverlayCLSID)
                {
                    throw new IOException("Cannot read circle overlay stream. Unrecognized guid: " + clsid);
                }

                // No need to parse data, just read it and write it back to binary stream
                circleOverlayData.Write(ReadBytes(48), 0, 48);
                // The label follows 48 fixed bytes, as a character count and then UTF-16 text. A
                // 5-character label gives 16 + 48 + 4 + 10 = 78 bytes in total.
                int labelLength = ReadInt32();
                circleOverlayData.Write(BitConverter.GetBytes(labelLength), 0, 4);
                circleOverlayData.Write(ReadBytes(labelLength * 2), 0, labelLength * 2);
            }

            return circleOverlayData.ToArray();
        }

        /// <summary>Reads a property bag from a text reader.</summary>
        public PropertyBag ReadPropertyBag()
        {
            PropertyBag propertyBag = new PropertyBag();

            // Each of the propCount entries is a length-prefixed name followed by one variant.
            int propCount = base.ReadInt32();

            for (int i = 0; i < propCount; ++i)
            {
                string propName = ReadString();
                object propValue = ReadVariant();
                propertyBag.Set(propName, propValue);
            }

            return propertyBag;
        }

        /// <summary>
        /// Each variant takes a 16-byte slot: an Int16 type, 6 bytes of padding, then an 8-byte
        /// value area. Values shorter than 8 bytes are followed by skipped bytes. VT_EMPTY returns
        /// null, and an unknown type throws after its 8-byte header has already been read.
        /// </summary>
        private object ReadVariant()
        {
            VarEnum varType = (VarEnum)base.ReadInt16();
            base.ReadInt16();      // Padding
            base.ReadInt16();      // Padding
            base.ReadInt16();      // Padding

            object val = null;

            switch (varType)
            {
                case VarEnum.VT_I1:
                    val = base.ReadSByte();
                    base.ReadBytes(7);
                    break;
                case VarEnum.VT_UI1:
                    val = base.ReadByte();
                    base.ReadBytes(7);
                    break;
                case VarEnum.VT_I2:
                    val = base.ReadInt16();
                    base.ReadBytes(6);
                    break;
                case VarEnum.VT_UI2:
                    val = base.ReadUInt16();
                    base.ReadBytes(6);
                    break;
                case VarEnum.VT_BOOL:
                    val = (base.ReadInt16() != 0);
                    base.ReadBytes(6);
                    break;
                case VarEnum.VT_I4:
                    val = base.ReadInt32();
                    base.ReadBytes(4);
                    break;
                case VarEnum.VT_UI4:
                    val = base.ReadUInt32();
                    base.ReadBytes(4);
                    break;
                case VarEnum.VT_R4:
                    val = base.ReadSingle();
                    base.ReadBytes(4);
                    break;
                // VT_INT is read the same way as VT_I4.
                case VarEnum.VT_INT:
                    val = base.ReadInt32();
                    base.ReadBytes(4);
                    break;
                case VarEnum.VT_UINT:
                    val = base.ReadUInt32();
                    base.ReadBytes(4);
                    break;
                case VarEnum.VT_I8:
                    val = base.ReadInt64();
                    break;
                case VarEnum.VT_UI8:
                    val = base.ReadUInt64();
                    break;
                case VarEnum.VT_R8:
                    val = base.ReadDouble();
                    break;
                case VarEnum.VT_BSTR:
                    // The 8-byte value area is skipped and the text comes after the slot, so
                    // string variants run past 16 bytes.
                    base.ReadBytes(8);
                    val = this.ReadString();
                    break;
                case VarEnum.VT_EMPTY:
                    base.ReadBytes(8);
                    break;
                default:
                    throw new IOException("Cannot read property bag. Unsupported variant type: " + varType);
            }

            return val;
        }
    }
}
