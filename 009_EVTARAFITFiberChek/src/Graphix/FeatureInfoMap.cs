/*
 * Keeps two grids of feature or region names, a primary one and an optional secondary one, where
 * each cell holds the name found at that pixel. GetDescription and GetDescriptions look up a point
 * by searching a circle around it in the primary grid first. Only when that finds nothing do they
 * map the point through ScaleTransform and the shift values into the secondary grid and search
 * there. For storage, each grid is reduced to a dictionary from name to flat cell indexes plus its
 * width and height, and that form is what all three formats read and write. Full grids are rebuilt
 * lazily the first time the properties are read. Extension methods at the end read and write
 * images and colors on binary streams.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.SST.MCOSST;

namespace EVTARA.FIT.FiberChek.Graphix
{
    // When changing this class be sure to also change the corresponding Java class

    /// <summary>
    /// This class is used as a storage space for cached regions and features of a fiber face.  When passed in to the particular fiber face, all the features will be at their high magnification locations.  
    /// FiberCark will use the zoom factor to build a transform for the custom map, so that if it is known that the tip is very clean, then the upper left portion of the image may be deemed free of contamination, 
    /// it may be cached.  PASS will not be clean, so the cached region will invalidated and the entire area searched.  However ESCON Tx and Rx may be clean, so the cached regions may be used to speed up the 
    /// search and then PASS will just search its known regions.  
    /// 
    /// This class is attribute-based that way the Android object may be easily reproduced.  When using Android port be sure to use the FASTSerialize methods and offer caching using those means.  Serializable
    /// remains for legacy automation functionality.
    /// </summary>
    [Serializable()]
    [ComVisible(false)]
    public class FeatureInfoMap : ISerializable, IObjectMappable, IFASTSerializable
    {
        #region Fields 

        /// current working version, ignored in java
        public static readonly Version CurVersion = new Version("1.0");

        /// <summary>
        /// These sizes are valid only together with the compressed maps: OnSerializing sets them
        /// from the grids, the constructors restore them, and Decompress uses them to size the
        /// rebuilt grid. They are zero when the grid is null.
        /// </summary>
        private int PrimaryMapWidth;
        private int PrimaryMapHeight;
        private int SecondaryMapWidth;
        private int SecondaryMapHeight;

        /// <summary>
        /// Each key is a name, and its list holds flat indexes computed as width * y + x, in the
        /// row-major order Compress scans. A null value means there is no primary grid.
        /// </summary>
        private Dictionary<string, List<int>> CompressedPrimaryMap;

        private Dictionary<string, List<int>> CompressedSecondaryMap;
        
        /// <summary>
        /// Only the SerializationInfo and IObjectMap paths write this field. The binary stream
        /// written by FASTSerialize carries no version.
        /// </summary>
        private Version version = CurVersion;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Just to conform to serializable.
        /// </summary>
        public FeatureInfoMap()
        {
            // A scale of 1 with both shifts left at 0 maps a primary point straight to the same
            // secondary point, so (10, 7) stays (10, 7).
            this.ScaleTransform = 1.0D;
            this.primaryMap = null;
            this.secondaryMap = null;
        }

        /// <summary>
        /// For de-serializing
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected FeatureInfoMap(SerializationInfo info, StreamingContext context) : this()
        {
            // Data with a version newer than CurVersion is refused. Equal or older versions are
            // read with the same keys.
            this.version = info.GetValue("Version", typeof(Version)) as Version;
            if (this.version > FeatureInfoMap.CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(FeatureInfoMap), FeatureInfoMap.CurVersion, this.version);
            }

            this.ScaleTransform = info.GetDouble("ScaleTransform");
            this.ShiftTransformX = info.GetDouble("ShiftTransformX");
            this.ShiftTransformY = info.GetDouble("ShiftTransformY");

            this.PrimaryMapWidth = info.GetInt32("PrimaryMapWidth");
            this.PrimaryMapHeight = info.GetInt32("PrimaryMapHeight");

            // The cast with as leaves a null stored value as null, so that grid stays null after
            // lazy loading.
            this.CompressedPrimaryMap = info.GetValue("CompressedPrimaryMap", typeof(Dictionary<string, List<int>>)) as Dictionary<string, List<int>>;

            this.SecondaryMapWidth = info.GetInt32("SecondaryMapWidth");
            this.SecondaryMapHeight = info.GetInt32("SecondaryMapHeight");

            this.CompressedSecondaryMap = info.GetValue("CompressedSecondaryMap", typeof(Dictionary<string, List<int>>)) as Dictionary<string, List<int>>;
        }

        #endregion

        #region Public API

        /// <summary>
        /// GetObjectData writes fields explicitly, so the full grid never reaches the stream. Only
        /// its compressed form is stored.
        /// </summary>
        [NonSerialized()]
        private string[,] primaryMap;
        /// <summary>
        /// Contains the features/regions found on the primary map.
        /// Do not serialize, save space for cache.
        /// </summary>
        public string[,] PrimaryMap
        {
            get
            {
                // DecompressMaps rebuilds both grids at once, so reading PrimaryMap also fills in
                // a pending secondary grid.
                if (this.primaryMap == null && this.CompressedPrimaryMap != null)
                {
                    this.DecompressMaps();
                }
                return this.primaryMap;
            }
            set
            {
                // Setting the grid does not update CompressedPrimaryMap. OnSerializing rebuilds
                // the compressed form from the grid before every write.
                this.primaryMap = value;
            }
        }

        [NonSerialized()]
        private string[,] secondaryMap;
        /// <summary>
        /// Contains the features/regions of the secondary map.
        /// Do not serialize, save space for cache.
        /// </summary>
        public string[,] SecondaryMap
        {
            get
            {
                if (this.secondaryMap == null && this.CompressedSecondaryMap != null)
                {
                    this.DecompressMaps();
                }
                return this.secondaryMap;
            }
            set
            {
                this.secondaryMap = value;
            }
        }

        /// <summary>
        /// Get/Set the scale transform.
        /// </summary>
        public double ScaleTransform { get; set; }
        /// <summary>
        /// Get/Set the X-axis translation transform.
        /// </summary>
        public double ShiftTransformX { get; set; }
        /// <summary>
        /// Get/Set the Y-axis translation transform.
        /// </summary>
        public double ShiftTransformY { get; set; }

        /// <summary>
        /// Get a description(feature name) from the maps based on coordinates
        /// </summary>
        /// <param name="x">X coordinate to check</param>
        /// <param name="y">Y coordinate to check</param>
        /// <returns></returns>
        public ImageHitInfo GetDescription(int x, int y, int searchRadius)
        {
            // Text stays null when nothing is found in either grid. The bounds check reads
            // PrimaryMap directly, so a primary grid must be present.
            ImageHitInfo info = new ImageHitInfo { Text = null };
            // Dimension 0 is x and dimension 1 is y, so GetUpperBound(0) is width - 1. A point
            // outside the grid skips the primary search.
            if (0 <= x && x <= this.PrimaryMap.GetUpperBound(0) && 0 <= y && y <= this.PrimaryMap.GetUpperBound(1))
            {
                info = FeatureInfoMap.FindClosestHit(this.PrimaryMap, x, y, searchRadius);
            }
            if (string.IsNullOrEmpty(info.Text) && this.SecondaryMap != null)
            {
                // The radius is scaled as well as the point. For example, with scale 2, shift (5,
                // 3) and radius 4, the point (10, 10) becomes (25, 23) and the radius becomes 8.
                x = (int)Math.Round((double)x * ScaleTransform + ShiftTransformX);
                y = (int)Math.Round((double)y * ScaleTransform + ShiftTransformY);
                int radius = (int)Math.Round((double)searchRadius * ScaleTransform);
                if (0 <= x && x <= this.SecondaryMap.GetUpperBound(0) && 0 <= y && y <= this.SecondaryMap.GetUpperBound(1))
                {
                    info = FeatureInfoMap.FindClosestHit(this.SecondaryMap, x, y, radius);
                }
            }
            return info;
        }

        /// <summary>
        /// Get a description(feature name) from the maps based on coordinates
        /// </summary>
        /// <param name="x">X coordinate to check</param>
        /// <param name="y">Y coordinate to check</param>
        /// <returns></returns>
        public IDictionary<string, ImageHitInfo> GetDescriptions(int x, int y, int searchRadius)
        {
            // The dictionary stays empty when the point lies outside the primary grid, which lets
            // the secondary search run.
            IDictionary<string, PrivateHitInfo> hits = new Dictionary<string, PrivateHitInfo>();
            if (0 <= x && x <= this.PrimaryMap.GetUpperBound(0) && 0 <= y && y <= this.PrimaryMap.GetUpperBound(1))
            {
                hits = FeatureInfoMap.FindHits(this.PrimaryMap, x, y, searchRadius);
            }
            
            // The secondary grid is searched only when the primary search returned no names at
            // all, never in addition to it.
            if(hits.Count == 0 && this.SecondaryMap != null)
            {
                x = (int)Math.Round((double)x * ScaleTransform + ShiftTransformX);
                y = (int)Math.Round((double)y * ScaleTransform + ShiftTransformY);
                int radius = (int)Math.Round((double)searchRadius * ScaleTransform);
                if (0 <= x && x <= this.SecondaryMap.GetUpperBound(0) && 0 <= y && y <= this.SecondaryMap.GetUpperBound(1))
                {
                    hits = FeatureInfoMap.FindHits(this.SecondaryMap, x, y, radius);
                }
            }

            // After a secondary fallback, x and y already hold secondary-grid coordinates, so
            // SearchPoint is in the same grid as HitPoint.
            IDictionary<string, ImageHitInfo> res = new Dictionary<string, ImageHitInfo>();
            foreach(KeyValuePair<string, PrivateHitInfo> kvp in hits)
            {
                ImageHitInfo info = new ImageHitInfo
                {
                    Text = kvp.Key,
                    SearchPoint = new Point(x, y),
                    HitPoint = new Point(kvp.Value.X, kvp.Value.Y)
                };
                res.Add(kvp.Key, info);
            }

            return res;
        }

        /// <summary>
        /// Takes the name whose nearest cell is closest to the point. OrderBy is stable, so names
        /// at equal distances keep the order in which FindHits' dictionary enumerates them.
        /// </summary>
        private static ImageHitInfo FindClosestHit(string[,] array, int x, int y, int radius)
        {
            ImageHitInfo info = new ImageHitInfo();

            var hits = from hit in FindHits(array, x, y, radius)
                       orderby hit.Value.Distance
                       select hit;

            KeyValuePair<string, PrivateHitInfo> closest = hits.FirstOrDefault();
            // With no hits, FirstOrDefault returns a default pair whose key is null, so only the
            // empty info is returned.
            if (closest.Key != null)
            {
                info.Text = closest.Key;
                info.HitPoint = new Point(closest.Value.X, closest.Value.Y);
                info.SearchPoint = new Point(x, y);
            }

            return info;
        }

        /// <summary>
        /// Scans the square around the point, clipped to the grid, and keeps cells within Euclidean
        /// distance radius. For each name it records the nearest cell. For example, at (2, 2) with
        /// radius 3, cell (5, 2) is at distance 3 and included, while (5, 5) is at about 4.24 and
        /// skipped.
        /// </summary>
        private static IDictionary<string, PrivateHitInfo> FindHits(string[,] array, int x, int y, int radius)
        {
            int minX = Math.Max(0, x - radius);
            int maxX = Math.Min(x + radius, array.GetUpperBound(0));
            int minY = Math.Max(0, y - radius);
            int maxY = Math.Min(y + radius, array.GetUpperBound(1));

            Dictionary<string, PrivateHitInfo> hits = new Dictionary<string, PrivateHitInfo>();
            string region = null;

            for (int j = minY; j <= maxY; j++)
            {
                for (int i = minX; i <= maxX; i++)
                {
                    region = array[i, j];
                    // Null and empty cells mean no feature and are never reported.
                    if (!string.IsNullOrEmpty(region))
                    {
                        double range = Math.Sqrt((x - i) * (x - i) + (y - j) * (y - j));
                        if (range <= radius)
                        {
                            if (hits.ContainsKey(region))
                            {
                                PrivateHitInfo previousClosestPoint = hits[region];
                                // The strict comparison keeps the first cell found on ties. That
                                // is the earliest one in the row-by-row scan: lowest y, then
                                // lowest x.
                                if (range < previousClosestPoint.Distance)
                                {
                                    hits[region] = new PrivateHitInfo { Distance = range, X = i, Y = j };
                                }
                            }
                            else
                            {
                                hits[region] = new PrivateHitInfo { Distance = range, X = i, Y = j };
                            }
                        }
                    }
                }
            }

            return hits;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Each grid is rebuilt only when its compressed form exists and the grid is still null. A
        /// grid assigned through the setter is never overwritten.
        /// </summary>
        private void DecompressMaps()
        {
            if (this.CompressedPrimaryMap != null && this.primaryMap == null)
            {
                this.PrimaryMap = Decompress(this.CompressedPrimaryMap, this.PrimaryMapWidth, this.PrimaryMapHeight);
            }
            else if (this.primaryMap == null)
            {
                this.PrimaryMap = null;
            }

            if (this.CompressedSecondaryMap != null && this.secondaryMap == null)
            {
                this.SecondaryMap = Decompress(this.CompressedSecondaryMap, this.SecondaryMapWidth, this.SecondaryMapHeight);
            }
            else if (this.secondaryMap == null)
            {
                this.SecondaryMap = null;
            }
        }

        /// <summary>
        /// Holds the nearest cell found for one name and its distance from the search point.
        /// </summary>
        private struct PrivateHitInfo
        {
            public int X;
            public int Y;
            public double Distance;
        }

        #endregion

        #region Implementation of iSerializable

        /// <summary>
        /// During formatter serialization the [OnSerializing] callback runs before this method, so
        /// these fields reflect the current grids. The keys must match the deserializing
        /// constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", this.version);

            info.AddValue("ScaleTransform", this.ScaleTransform);
            info.AddValue("ShiftTransformX", this.ShiftTransformX);
            info.AddValue("ShiftTransformY", this.ShiftTransformY);

            info.AddValue("PrimaryMapWidth", this.PrimaryMapWidth);
            info.AddValue("PrimaryMapHeight", this.PrimaryMapHeight);

            info.AddValue("CompressedPrimaryMap", this.CompressedPrimaryMap);

            info.AddValue("SecondaryMapWidth", this.SecondaryMapWidth);
            info.AddValue("SecondaryMapHeight", this.SecondaryMapHeight);

            info.AddValue("CompressedSecondaryMap", this.CompressedSecondaryMap);
        }
        #endregion

        #region Implementation of ISerializable OnSerializing

        [OnSerializing]
        internal void OnSerializing(StreamingContext context)
        {
            // Reading the property first expands any pending compressed data. A map that was
            // loaded but never looked at is therefore decompressed and compressed again.
            if (this.PrimaryMap == null)
            {
                this.CompressedPrimaryMap = null;
                // A null grid is stored as a null map with size 0 x 0, which restores to a null
                // grid.
                this.PrimaryMapWidth = 0;
                this.PrimaryMapHeight = 0;
            }
            else
            {
                // GetLength(0) is the width (x) and GetLength(1) is the height (y), the same order
                // Compress uses for its flat index.
                this.PrimaryMapWidth = this.PrimaryMap.GetLength(0);
                this.PrimaryMapHeight = this.PrimaryMap.GetLength(1);
                this.CompressedPrimaryMap = Compress(this.PrimaryMap);
            }

            if (this.SecondaryMap == null)
            {
                this.CompressedSecondaryMap = null;
                this.SecondaryMapWidth = 0;
                this.SecondaryMapHeight = 0;
            }
            else
            {
                this.SecondaryMapWidth = this.SecondaryMap.GetLength(0);
                this.SecondaryMapHeight = this.SecondaryMap.GetLength(1);
                this.CompressedSecondaryMap = Compress(this.SecondaryMap);
            }
        }

        #endregion

        #region Implementation of IObjectMappable

        /// <summary>
        /// This constructor does not chain to the parameterless one. All transform and size values
        /// come from the map instead.
        /// </summary>
        public FeatureInfoMap(IObjectMap data)
        {
            this.version = data.GetObject<Version>("Version");
            if (this.version > FeatureInfoMap.CurVersion)
            {
                throw new IncompatibleFormatVersionException(typeof(FeatureInfoMap), FeatureInfoMap.CurVersion, this.version);
            }

            this.ScaleTransform = data.GetDouble("ScaleTransform");
            this.ShiftTransformX = data.GetDouble("ShiftTransformX");
            this.ShiftTransformY = data.GetDouble("ShiftTransformY");

            this.PrimaryMapWidth = data.GetInt("PrimaryMapWidth");
            this.PrimaryMapHeight = data.GetInt("PrimaryMapHeight");

            // A separate dictionary is created for each grid so primary and secondary never share
            // entries. An entry marked null leaves the field null.
            Dictionary<string, List<int>> cmap = new Dictionary<string,List<int>>();

            if (!data.IsNull("CompressedPrimaryMap"))
            {
                FromPropertyMap(data.GetPropertyMap("CompressedPrimaryMap"), cmap);
                this.CompressedPrimaryMap = cmap;
            }

            this.SecondaryMapWidth = data.GetInt("SecondaryMapWidth");
            this.SecondaryMapHeight = data.GetInt("SecondaryMapHeight");

            cmap = new Dictionary<string, List<int>>();

            if (!data.IsNull("CompressedSecondaryMap"))
            {
                FromPropertyMap(data.GetPropertyMap("CompressedSecondaryMap"), cmap);
                this.CompressedSecondaryMap = cmap;
            }
        }

        public void MapTo(IObjectMap data)
        {
            // Refreshes the compressed fields from the current grids, so edits made through the
            // setters are included.
            this.OnSerializing(new StreamingContext());

            data.SetObject("Version", this.version);

            data.SetDouble("ScaleTransform", this.ScaleTransform);
            data.SetDouble("ShiftTransformX", this.ShiftTransformX);
            data.SetDouble("ShiftTransformY", this.ShiftTransformY);

            data.SetInt("PrimaryMapWidth", this.PrimaryMapWidth);
            data.SetInt("PrimaryMapHeight", this.PrimaryMapHeight);

            // A missing map is written as an explicit null, which the IObjectMap constructor
            // detects with IsNull.
            if (CompressedPrimaryMap != null)
            {
                ToPropertyMap(this.CompressedPrimaryMap, data.SetNewPropertyMap("CompressedPrimaryMap"));
            }
            else
            {
                data.SetNull("CompressedPrimaryMap");
            }
           
            data.SetInt("SecondaryMapWidth", this.SecondaryMapWidth);
            data.SetInt("SecondaryMapHeight", this.SecondaryMapHeight);

            if (CompressedSecondaryMap != null)
            {
                ToPropertyMap(this.CompressedSecondaryMap, data.SetNewPropertyMap("CompressedSecondaryMap"));
            }
            else
            {
                data.SetNull("CompressedSecondaryMap");
            }
        }

        /// <summary>
        /// Compress the map to a smaller size so marshaling isn't so slow.  Saves a LOT of time.
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        private static Dictionary<string, List<int>> Compress(string[,] array)
        {
            // Scans row by row and appends each cell's flat index under its name. With width 4,
            // cell (1, 2) becomes 4 * 2 + 1 = 9. Null and empty cells are left out, so an empty
            // string in a grid comes back as null.
            Dictionary<string, List<int>> map = new Dictionary<string, List<int>>();

            int w = array.GetLength(0);
            int h = array.GetLength(1);

            string feature = null;

            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    feature = array[i, j];                    
                    if (!string.IsNullOrEmpty(feature))
                    {
                        if (!map.ContainsKey(feature))
                        {
                            map[feature] = new List<int>();
                        }

                        map[feature].Add(w * j + i);
                    }
                }
            }

            return map;
        }

        private static string[,] Decompress(Dictionary<string, List<int>> map, int w, int h)
        {
            // Sizes come from stored data, so they are checked before allocating.
            if (w < 0 || h < 0)
            {
                throw new InvalidDataException("Invalid feature map dimensions.");
            }

            // Indexes are stored as w * y + x in an int, so a map never holds more cells than that.
            long cells = (long)w * h;
            // The size is computed as a long, so a product above int.MaxValue is caught instead of
            // overflowing. No int index could address cells beyond that limit anyway.
            if (cells > int.MaxValue)
            {
                throw new InvalidDataException("Invalid feature map dimensions.");
            }

            string[,] array = new string[w, h];
            
            int x, y;
            x = y = 0;

            foreach (string feature in map.Keys)
            {
                foreach (var index in map[feature])
                {
                    // When the width is 0, cells is 0, so every index is rejected here before the
                    // modulo below could divide by zero.
                    if (index < 0 || index >= cells)
                    {
                        throw new InvalidDataException("Feature map index out of range.");
                    }

                    // This reverses Compress. For example, index 9 with width 4 gives x = 9 % 4 =
                    // 1 and y = 9 / 4 = 2.
                    x = index % w;
                    y = index / w;

                    // If two names list the same index, the name enumerated later wins that cell.
                    array[x, y] = feature;
                }
            }

            return array;
        }

        /// <summary>
        /// Each name becomes an int list in the property map, keeping the index order that
        /// Decompress and the readers expect.
        /// </summary>
        private static void ToPropertyMap(Dictionary<string, List<int>> src, IPropertyMap dest)
        {
            foreach (string key in src.Keys)
            {
                IPropertyList list = dest.SetNewPropertyList(key);
                foreach (int i in src[key])
                {
                    list.AddInt(i);
                }
            }
        }

        private static void FromPropertyMap(IPropertyMap src, Dictionary<string, List<int>> dest)
        {
            foreach (string key in src.PropertyNames)
            {
                IPropertyList list = src.GetPropertyList(key);
                // A name already present in dest is replaced, not merged.
                dest[key] = new List<int>(list.AsIntList());
            }
        }

        #endregion

        #region Unexposed implementation of IFASTSerializable

        /// <summary>
        /// Forward Graphix reference (don't use java like that, but it's so we're compliant with Serializable
        /// </summary>
        public object SourceFeatureMap { get; set; }

        /// <summary>
        /// Fields are read in exactly the order FASTSerialize writes them: three transform doubles,
        /// then primary width, height and map, then secondary width, height and map. There is no
        /// version check on this path.
        /// </summary>
        public FeatureInfoMap(BinaryReaderEx reader)
        {
            this.ScaleTransform = reader.ReadDouble();
            this.ShiftTransformX = reader.ReadDouble();
            this.ShiftTransformY = reader.ReadDouble();

            this.PrimaryMapWidth = reader.ReadInt32();
            this.PrimaryMapHeight = reader.ReadInt32();
            this.CompressedPrimaryMap = ReadMap(reader);

            this.SecondaryMapWidth = reader.ReadInt32();
            this.SecondaryMapHeight = reader.ReadInt32();
            this.CompressedSecondaryMap = ReadMap(reader);
        }

        public void FASTSerialize(BinaryWriterEx writer)
        {
            // Rebuilds the compressed maps and sizes from the grids before writing them.
            OnSerializing(new StreamingContext());
            writer.Write(ScaleTransform);
            writer.Write(ShiftTransformX);
            writer.Write(ShiftTransformY);

            writer.Write(PrimaryMapWidth);
            writer.Write(PrimaryMapHeight);
            Write(this.CompressedPrimaryMap, writer);

            writer.Write(SecondaryMapWidth);
            writer.Write(SecondaryMapHeight);
            Write(this.CompressedSecondaryMap, writer);
        }

        private static void Write(Dictionary<string, List<int>> map, BinaryWriterEx writer)
        {
            if (map == null)
            {
                // A count of -1 marks a null map. Otherwise the map's count follows, then for each
                // name its string, its index count and its indexes.
                writer.Write(-1);
                return;
            }

            writer.Write(map.Count);
            foreach (KeyValuePair<string, List<int>> kvp in map)
            {
                writer.Write(kvp.Key);
                List<int> list = kvp.Value;
                writer.Write(list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    writer.Write(list[i]);
                }
            }
        }

        private static Dictionary<string, List<int>> ReadMap(BinaryReaderEx reader)
        {
            int size = reader.ReadInt32();
            // Any negative count reads back as a null map, not only -1.
            if (size < 0)
            {
                return null;
            }
            Dictionary<string, List<int>> map = new Dictionary<string, List<int>>();
            for (int i = 0; i < size; i++)
            {
                string feature = reader.ReadString();
                int count = reader.ReadInt32();
                List<int> indexes = new List<int>();
                for (int j = 0; j < count; j++)
                {
                    indexes.Add(reader.ReadInt32());
                }
                // Add throws on a repeated name, so a stream listing the same name twice fails to
                // load.
                map.Add(feature, indexes);
            }
            return map;
        }
        #endregion
    }
    #region Extensions to FFOS

    public static class FFOSExtensions
    {
        /// <summary>
        /// Images are stored as an int byte length followed by encoded bytes. A negative length
        /// stands for a null image.
        /// </summary>
        public static Image ReadImage(this BinaryReader reader)
        {
            int byteCnt = reader.ReadInt32();
            if (byteCnt < 0)
                return null;
            byte[] bytes = reader.ReadBytes(byteCnt);
            return GraphicsEngine.Current.FromStream(new MemoryStream(bytes));
        }
        public static void Write(this BinaryWriter writer, Image image)
        {
            if (image != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // The image is encoded as PNG into memory first so that its length can be
                    // written before the bytes.
                    GraphicsEngine.Current.Save(image, ms, ImageFormat.Png);
                    writer.Write((int)ms.Length);
                    // Save leaves the stream position at the end, and CopyTo copies from the
                    // current position. Without rewinding, nothing would be copied.
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.CopyTo(writer.BaseStream);
                }
            }
            else
            {
                writer.Write(-1);
            }
        }
        /// <summary>
        /// Adds helper method to read a Color and return it.
        /// </summary>
        /// <param name="reader">Must not be null.</param>
        /// <returns>The Color</returns>
        public static Color ReadColor(this BinaryReader reader)
        {
            // The color is stored as one packed ARGB int, matching what Write(Color) stores with
            // ToArgb.
            return Color.FromArgb(reader.ReadInt32());
        }
        /// <summary>
        /// Adds helper method to write a Color value.
        /// </summary>
        /// <param name="writer">Must not be null.</param>
        /// <param name="color"></param>
        public static void Write(this BinaryWriter writer, Color color)
        {
            writer.Write(color.ToArgb());
        }
    }
    #endregion
}
