/*
 * Registers three mappers that convert colors, images and versions to and from an object map,
 * keyed in a shared dictionary by the exact type each one handles. Each mapper reads with
 * GetObject<T>, which returns default(T) for any other T. It writes with PutObject, which ignores
 * objects of other types. CanMapType matches only its own type exactly, so subclasses are not
 * matched. Each reader must use the same fixed key its writer sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SST = EVTARA.FIT.SST;
using MCOSST = EVTARA.FIT.SST.MCOSST;
using Graphix = EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek
{
    /// <summary>
    /// Factory to create common framework type mappers.
    /// </summary>
    public static class FrameworkTypeMappers
    {
        /// <summary>
        /// Gets a collection of the common framework type mappers.
        /// </summary>
        public static readonly IDictionary<Type,MCOSST.IObjectMapper> Mappers;

        static FrameworkTypeMappers()
        {
            Mappers = new Dictionary<Type,MCOSST.IObjectMapper>();
            Mappers.Add(typeof(Graphix.Image), new ImageMapper());
            Mappers.Add(typeof(Version), new VersionMapper());
            Mappers.Add(typeof(Graphix.Color), new ColorMapper());
        }
    }

    public class ColorMapper : MCOSST.IObjectMapper
    {
        public T GetObject<T>(MCOSST.IObjectMap source)
        {
            var type = typeof(T);
            if (type == typeof(Graphix.Color))
            {
                // Substring(1) drops the leading "#" written by PutObject. The hex parse then
                // reinterprets eight digits as a signed value, so "#FFFFFFFF" yields -1, which is
                // the ARGB of opaque white.
                return (T)(object)Graphix.Color.FromArgb(System.Int32.Parse(source.GetString("ARGBString").Substring(1), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowHexSpecifier));
            }
            return default(T);
        }
        public void PutObject(object source, MCOSST.IObjectMap dest)
        {
            if (source is Graphix.Color)
            {
                var val = (Graphix.Color)source;
                // X8 pads to eight digits and prints a negative ARGB in two's complement, so
                // opaque black (-16777216) is stored as "#FF000000".
                dest.SetString("ARGBString", "#" + String.Format("{0:X8}", val.ToArgb()));
            }
        }
        public bool CanMapType(Type type)
        {
            return type == typeof(Graphix.Color);
        }
    }

    public class ImageMapper : MCOSST.IObjectMapper
    {
        public T GetObject<T>(MCOSST.IObjectMap source)
        {
            var type = typeof(T);
            if (type == typeof(Graphix.Image))
            {
                var data = source.GetBinary("PNGBinary");
                // The stored bytes are expected to hold a PNG, which the current graphics engine
                // decodes.
                return (T)(object)Graphix.GraphicsEngine.Current.FromStream(new System.IO.MemoryStream(data));
            }
            return default(T);
        }
        public void PutObject(object source, MCOSST.IObjectMap dest)
        {
            var val = source as Graphix.Image;
            if (val != null)
            {
                var msPngStream = new System.IO.MemoryStream();
                Graphix.GraphicsEngine.Current.Save(val, msPngStream, Graphix.ImageFormat.Png);
                // ToArray copies the whole stream contents whatever its position, so no rewind is
                // needed after saving.
                dest.SetBinary("PNGBinary", msPngStream.ToArray());
            }
        }
        public bool CanMapType(Type type)
        {
            return type == typeof(Graphix.Image);
        }
    }

    public class VersionMapper : MCOSST.IObjectMapper
    {
        public T GetObject<T>(MCOSST.IObjectMap source)
        {
            var type = typeof(T);
            if (type == typeof(Version))
            {
                // This reads the string written by PutObject, such as "1.1", back into an equal
                // Version.
                return (T)(object)new Version(source.GetString("StringValue"));
            }
            return default(T);
        }
        public void PutObject(object source, MCOSST.IObjectMap dest)
        {
            var val = source as Version;
            if (val != null)
            {
                dest.SetString("StringValue", val.ToString());
            }
        }
        public bool CanMapType(Type type)
        {
            return type == typeof(Version);
        }
    }
}
