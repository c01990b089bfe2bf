/*
 * Holds the inspection criteria for a fiber end face. It keeps one entry per zone, plus two global
 * limits and a few legacy fields carried through for round trips. Active zones sit in one list;
 * zones removed by lowering NumberOfZones go onto an inactive stack, so raising the count again
 * restores them. The object can be loaded and saved four ways: a binary profile stream
 * (ReadFrom/WriteTo), .NET ISerializable, XML via FromXElement/ToXElement, and copies to or from
 * evaluation results and per-zone dictionaries. Zones is a read-only view created once over the
 * active list, so every loader clears or appends to the existing lists instead of replacing them.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Evaluation;

namespace EVTARA.FIT.FiberChek.Profiles
{
    #region class InspectionCriteria

    [Serializable]
    public class InspectionCriteria : ISerializable, System.IDisposable
    {
        #region ListStack

        /// <summary>
        /// Push appends and Pop removes the last element, so the end of the list is the top of the
        /// stack; the list indexer still gives bottom-to-top access for serialization.
        /// </summary>
        [Serializable]
        private class ListStack<T>: List<T> // a list implementing stack interface
        {
            public void Push( T item )
            {
                this.Add( item );
            }

            public T Pop()
            {
                // There is no empty check here, so on an empty list the indexer throws
                // ArgumentOutOfRangeException; callers test Count before popping.
                T res = this[ this.Count - 1 ];
                this.RemoveAt( this.Count - 1 );
                
                return res;
            }
        }

        #endregion

        #region InspectionCriteria Magic number & version
        
        /// <summary>
        /// Built from four ASCII bytes read as an Int32 in the platform's byte order; WriteTo
        /// writes it first and ReadFrom rejects any stream whose first Int32 differs.
        /// </summary>
        private static readonly int _CriteriaMagicNumber = BitConverter.ToInt32(Encoding.ASCII.GetBytes("icri"), 0);
        /// <summary>
        /// ReadFrom rejects any non-zero stream version below this, and WriteTo writes this
        /// constant as the version field.
        /// </summary>
        private static readonly double _MinCriteriaVersion = 1.3; // before 1.3 did not contain enough fields

        /// <summary>
        /// Zero means no version was read; ToXElement then leaves the legacy version element out.
        /// </summary>
        private double _version;    // current version of the profile, used to track format changes

        private string _name; // for internal use only; not displayed, but is stored in profile
        /// <summary>
        /// Written raw to the stream; when null, WriteTo writes 16 zero bytes (4 × sizeof(Int32))
        /// in its place so the stream layout stays the same size.
        /// </summary>
        private byte[] _circleOverlayData; // four integers: (x, y, r, flags)
        /// <summary>
        /// Only round-tripped through the binary stream and the XML LegacyInfo element; a value of
        /// zero is not written to XML.
        /// </summary>
        private int _activeZone;

        #endregion

        /// <summary>
        /// List that keeps active zones' criteria.
        /// </summary>
        ListStack<InspectionZone> m_activeZones;

        /// <summary>
        /// List that keeps 'inactive' zones' criteria.
        /// </summary>
        ListStack<InspectionZone> m_inactiveZones;

        #region Constructors, Readers and Writers

        public static readonly System.Version CurVersion = new System.Version("1.0");
        /// <summary>
        /// Starts as CurVersion and is replaced by the version read during deserialization or from
        /// XML; GetObjectData and ToXElement write it back out.
        /// </summary>
        System.Version version = CurVersion;
        public InspectionCriteria()
        {
            m_activeZones = new ListStack<InspectionZone>();
            m_inactiveZones = new ListStack<InspectionZone>();
            // The wrapper reads m_activeZones live, so later Push, Pop, Clear and Add calls show
            // through Zones without rebuilding it.
            this.Zones = new ReadOnlyCollection<InspectionZone>( m_activeZones );
        }

        internal InspectionCriteria( EvaluationResult evalResult, XmlDocument importXml ) : this()
        {
            this.CopyFrom( evalResult, importXml );
        }

        internal InspectionCriteria( Dictionary<int, Dictionary<string,object> > zonesDict ) : this()
        {
            this.CopyFrom( zonesDict );
        }

        /// <summary>
        /// Builds one active zone per zone result, in result order, and empties the inactive stack;
        /// the count is not checked against the 1–6 range that NumberOfZones enforces.
        /// </summary>
        internal void CopyFrom( EvaluationResult evalResult, XmlDocument importXml )
        {
            m_activeZones.Clear();
            m_inactiveZones.Clear();
            foreach( ZoneEvaluationResult res in evalResult.Zones )
            {
                m_activeZones.Add( new InspectionZone( res, importXml ) );
            }
        }

        internal void CopyFrom( Dictionary<int, Dictionary<string,object> > zonesDict )
        {
            m_activeZones.Clear();
            m_inactiveZones.Clear();
            // Zones are added in the dictionary's enumeration order and the integer keys
            // themselves are discarded.
            foreach( int key in zonesDict.Keys )
            {
                Dictionary<string, object> dict = zonesDict[ key ];
                m_activeZones.Add( new InspectionZone( dict ) );
            }
        }

        /// <summary>
        /// Writes keys 0 to NumberOfZones−1, replacing any existing entry under those keys with a
        /// fresh dictionary; inactive zones are not written and other keys are left untouched.
        /// </summary>
        internal void CopyTo( Dictionary<int, Dictionary<string,object> > criteriaDict )
        {
            for( int i = 0; i < this.NumberOfZones; i++ )
            {
                criteriaDict[ i ] = new Dictionary<string,object>();
                m_activeZones[ i ].CopyTo( criteriaDict[ i ] );
            }
        }
        /// <summary>
        /// Initializes a new instance of the InspectionCriteria class by filling it with data from the stream
        /// </summary>
        /// <param name="reader"></param>
        public InspectionCriteria( ProfileStreamReader reader): this()
        {
            ReadFrom( reader );
        }

        /// <summary>
        /// Explicitly reads inspection criteria data from the stream
        /// </summary>
        /// <param name="reader"></param>
        public void ReadFrom( ProfileStreamReader reader )
        {
            // The read order (magic, version, name, active count, total count, zones, two doubles,
            // overlay, active zone) must match WriteTo exactly.
            if(  reader.ReadInt32() != _CriteriaMagicNumber )
            {
                throw new IOException( "Invalid InspectionCriteria stream. Magic number does not match." );
            }

            _version = reader.ReadDouble();
            // A version of 0 passes; for example 1.2 throws, while 1.3 and 0 are accepted.
            if( _version != 0 && _version < _MinCriteriaVersion)
            {
                throw new OutdatedProfileFormatException( "Outdated InspectionCriteria format version: " + _version.ToInvariantString());
            }

            _name = reader.ReadString();

            // The second count includes the active zones. For example, active 3 and total 5 means
            // the stream holds five zones, and the last two become inactive.
            int numberOfActiveZones = reader.ReadInt32();
            int totalNumberOfZones = reader.ReadInt32();

            m_activeZones.Clear();
            m_inactiveZones.Clear();

            // i is declared outside the loops so the second loop continues from
            // numberOfActiveZones; if the total is not larger, no inactive zones are read.
            int i = 0;
            for( ; i < numberOfActiveZones; i++)
            {
                m_activeZones.Add( new InspectionZone( reader ) );
            }
            for( ; i < totalNumberOfZones; i++)
            {
                // Inactive zones are stored bottom to top, and WriteTo writes them in the same
                // list order, so the stack order survives a round trip.
                m_inactiveZones.Add( new InspectionZone( reader ) );
            }

            this.MaxEpoxyRingGap					= reader.ReadDouble();

            this.MaxCoreSaturationPercent			= reader.ReadDouble();

            _circleOverlayData = reader.ReadCircleOverlay();
            _activeZone = reader.ReadInt32();
        }

        /// <summary>
        /// Explicitly writes inspection criteria data to the stream
        /// </summary>
        /// <param name="writer"></param>
        public void WriteTo( ProfileStreamWriter writer )
        {
            writer.Write( _CriteriaMagicNumber );
            // The version written is the minimum-version constant, not the _version read earlier.
            writer.Write(_MinCriteriaVersion);

            writer.Write( _name );

            writer.Write( m_activeZones.Count );
            // Written as a total, not an inactive count, to match how ReadFrom splits the zones.
            writer.Write( m_activeZones.Count + m_inactiveZones.Count );

            for( int i = 0; i < m_activeZones.Count; i++ )
            {
                m_activeZones[ i ].WriteTo( writer );
            }

            for( int i = 0; i < m_inactiveZones.Count; i++ )
            {
                m_inactiveZones[ i ].WriteTo( writer );
            }

            writer.Write(this.MaxEpoxyRingGap);
            writer.Write(this.MaxCoreSaturationPercent);

            if(  _circleOverlayData  != null )
            {
                writer.Write( _circleOverlayData );
            }
            else
            {
                writer.WriteZeros( 4 * Marshal.SizeOf( typeof( Int32 ) ) );
            }
            writer.Write( _activeZone );
        }

        /// <summary>
        /// Copies the data from specified InspectionCriteria object to this one.
        /// </summary>
        /// <param name="other">Another instance of InspectionCriteria object to copy data from</param>
        public void CopyFrom( InspectionCriteria other )
        {
            // Copies the global limits first, then resizes this object's active list to the
            // other's count before copying zone data pairwise.
            this.MaxCoreSaturationPercent = other.MaxCoreSaturationPercent;
            this.MaxEpoxyRingGap = other.MaxEpoxyRingGap;
            // The setter moves zones between this object's own lists, or creates new ones, so both
            // active lists have the same length before the loop below indexes them. It throws if
            // the other object's count is outside 1–6.
            this.NumberOfZones = other.NumberOfZones;
            for( int i = 0; i < m_activeZones.Count; i++ )
            {
                m_activeZones[ i ].CopyFrom( other.m_activeZones[ i ] );
            }
            // Grows the inactive list to at least the other's size; any extra inactive zones this
            // object already had past that size are kept unchanged.
            while( m_inactiveZones.Count < other.m_inactiveZones.Count )
            {
                m_inactiveZones.Add( new InspectionZone() );
            }
            for( int i = 0; i < other.m_inactiveZones.Count; i++ )
            {
                m_inactiveZones[ i ].CopyFrom( other.m_inactiveZones[ i ] );
            }
            _version		= other._version;
            _name			= other._name;
        }



        #endregion

        #region Public Attributes and properties

        /// <summary>
        /// Contains criterias specific for each inspection zone.
        /// </summary>
        public ReadOnlyCollection<InspectionZone> Zones { get; private set; }

        public double MaxCoreSaturationPercent { get; set; }
        public double MaxEpoxyRingGap { get; set; }

        /// <summary>
        /// Changing the count never discards zone data; surplus active zones are parked on the
        /// inactive stack.
        /// </summary>
        public int NumberOfZones
        {
            get
            {
                return m_activeZones.Count;
            }
            set
            {
                // Enforces the 1–6 range before any list is touched, so a rejected value leaves
                // both lists as they were.
                if( value < 1 || value > 6 )
                {
                    throw new ArgumentOutOfRangeException( "The number of zones must be between 1 and 6, inclusive" );
                }
                int c1 = m_activeZones.Count;
                // Example: with active [z1,z2] and inactive [A,B], setting 5 gives diff 3. It pops
                // B, then A, then creates a new zone, giving active [z1,z2,B,A,new]. Setting 2
                // afterwards pushes new, A, then B, leaving inactive [new,A,B] with B on top.
                int diff = value - c1;
                if( diff > 0 )
                {
                    for( int i = 0; i < diff; i++ )
                    {
                        if( m_inactiveZones.Count != 0 )
                        {
                            m_activeZones.Push( m_inactiveZones.Pop() );
                        }
                        else
                        {
                            InspectionZone newZone = null;
                            newZone = new InspectionZone();
                            m_activeZones.Push( newZone );
                        }
                    }
                }
                else
                {
                    for( int i = 0; i < -diff; i++ )
                    {
                        if( m_activeZones.Count != 0 )
                        {
                            m_inactiveZones.Push( m_activeZones.Pop() );
                        }
                    }
                }
            }
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Constructs the InspectionCriteria object from the SerializationInfo. This method is automatically invoked
        /// during deserialization.
        /// </summary>
        /// <remarks>
        /// Keeps track of the version # and will
        /// throw an IncompatibleFormatVersionException if the version is higher than the one that corresponds to this code
        /// </remarks>
        protected InspectionCriteria( SerializationInfo info, StreamingContext context ) : this()
        {
            // The "Version" entry must be present; a version newer than CurVersion is rejected
            // before any other field is read.
            this.version = info.GetValue( "Version", typeof( System.Version ) ) as System.Version;

            if( this.version > InspectionCriteria.CurVersion )
            {
                throw new IncompatibleFormatVersionException( typeof( InspectionCriteria ), InspectionCriteria.CurVersion, this.version );
            }

            MaxCoreSaturationPercent    = info.GetDouble( "MaxCoreSaturationPercent" );
            MaxEpoxyRingGap             = info.GetDouble( "MaxEpoxyRingGap" );
            // The first c1 of the six slots become active zones; later non-null slots become
            // inactive zones.
            int c1                      = info.GetInt32( "NumberOfZones" );

            // Reads exactly six entries named "0" to "5", matching the six slots GetObjectData
            // writes. A slot below c1 is added even if it holds null, while null slots above it
            // are skipped.
            for (int i = 0; i < 6; i++)
            {
                InspectionZone zone = info.GetValue( i.ToString( CultureInfo.InvariantCulture.NumberFormat ), typeof( InspectionZone ) ) as InspectionZone;
                if( i < c1 )
                {
                    m_activeZones.Add( zone );
                }
                else if( zone != null )
                {
                    m_inactiveZones.Add( zone );
                }
            }
        }

        /// <summary>
        /// Populates a SerializationInfo object with the data required to serialize the InspectionCriteria.
        /// </summary>
        public void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "Version",                   this.version );

            info.AddValue( "MaxCoreSaturationPercent",  this.MaxCoreSaturationPercent );
            info.AddValue( "MaxEpoxyRingGap",           this.MaxEpoxyRingGap );

            info.AddValue( "NumberOfZones",             this.NumberOfZones );

            // Writes six slots: active zones first, then inactive zones in list order, then null.
            // For example, 2 active and 1 inactive give slots 0–1 active, slot 2 inactive[0], and
            // slots 3–5 null.
            for( int i = 0; i < 6; i++ )
            {
                InspectionZone zone = null;
                if( i < this.NumberOfZones )
                {
                    zone = m_activeZones[ i ];
                }
                else if( m_inactiveZones.Count > i - this.NumberOfZones )
                {
                    zone = m_inactiveZones[ i - this.NumberOfZones ];
                }
                info.AddValue( i.ToString( CultureInfo.InvariantCulture.NumberFormat ), zone );
            }
        }


        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Merges both lists into one so that every zone, including parked inactive ones, is
            // disposed; the lists themselves are not cleared.
            List<InspectionZone> allZones = new List<InspectionZone>( this.m_activeZones );

            allZones.AddRange( this.m_inactiveZones );

            foreach( var zone in allZones )
            {
                zone.Dispose();
            }
        }

        #endregion

        public void FromXElement( XElement criteria )
        {
            // A missing or unparsable Version attribute falls back to CurVersion, so only an
            // explicitly newer version throws.
            this.version = MiscUtils.TryParseVersion(MiscUtils.GetAttributeValue(criteria, "Version")) ?? InspectionCriteria.CurVersion;
            if (this.version != null && this.version > InspectionCriteria.CurVersion )
            {
                throw new IncompatibleFormatVersionException( typeof( InspectionCriteria ), InspectionCriteria.CurVersion, this.version );
            }

			// A missing or unparsable limit becomes double.MaxValue, which ToXElement treats as no
			// limit and leaves out, so an absent element round-trips as absent.
			this.MaxCoreSaturationPercent		= MiscUtils.TryParseDouble( MiscUtils.GetElementValue( criteria, "MaxCoreSaturationPercent" ), double.MaxValue );
			this.MaxEpoxyRingGap					= MiscUtils.TryParseDouble( MiscUtils.GetElementValue( criteria, "MaxEpoxyRingGap" ), double.MaxValue );

			int c1											= MiscUtils.TryParseInt( MiscUtils.GetElementValue( criteria, "NumberOfZones" ) );

            int i = 0;
            // Zones are appended without clearing the lists first, so an object that already holds
            // zones keeps them ahead of the ones read here.
            foreach( XElement zoneXml in criteria.Elements( "InspectionZone" ) )
            {
                InspectionZone zone = new InspectionZone( );
                zone.FromXElement( zoneXml );

                // The first c1 InspectionZone elements, in document order, become active and the
                // rest are pushed in order onto the inactive list, mirroring the slot order
                // ToXElement writes.
                if( i < c1 )
			    {
				    m_activeZones.Add( zone );
			    }
			    else if( zone != null )
			    {
				    m_inactiveZones.Add( zone );
			    }
                i++;
            }

            // if these consecutive names don't exist, they have no effect on the product
            XElement legacyRootXml = criteria.Element( "LegacyInfo" );
            // LegacyInfo is optional; when it is absent, the legacy fields keep their current
            // values.
            if( legacyRootXml != null )
            {
                _version	    = MiscUtils.TryParseDouble(MiscUtils.GetElementValue(legacyRootXml, "version"));
			    _name			= MiscUtils.GetElementValue( legacyRootXml, "name" );

                string circleOverlayDataBase64String = MiscUtils.GetElementValue(legacyRootXml, "circleOverlayData");
                if (null != circleOverlayDataBase64String)
                {
                    // The element text is decoded as Base64; text that is not valid Base64 makes
                    // Convert throw FormatException.
                    _circleOverlayData = Convert.FromBase64String(circleOverlayDataBase64String);
                }

                _activeZone = MiscUtils.TryParseInt(MiscUtils.GetElementValue(legacyRootXml, "activeZone"));
            }
        }
        public XElement ToXElement()
        {
            XElement retVal = new XElement("InspectionCriteria");
            retVal.Add(new XAttribute("Version", this.version));

            // double.MaxValue marks an unset limit, so it is omitted here and restored as MaxValue
            // by FromXElement.
            if (this.MaxCoreSaturationPercent < double.MaxValue)
                retVal.Add(new XElement("MaxCoreSaturationPercent", this.MaxCoreSaturationPercent.ToInvariantString()));

            if (this.MaxEpoxyRingGap < double.MaxValue)
                retVal.Add(new XElement("MaxEpoxyRingGap", this.MaxEpoxyRingGap.ToInvariantString()));

            //1 PER ZONE BELOW
            retVal.Add(new XElement("NumberOfZones", this.NumberOfZones.ToInvariantString()));

            // Uses the same six-slot layout as GetObjectData but skips empty slots. Active zones
            // always come first, so FromXElement can split them again using NumberOfZones.
            for (int i = 0; i < 6; i++)
            {
                InspectionZone zone = null;
                if (i < this.NumberOfZones)
                {
                    zone = m_activeZones[i];
                }
                else if (m_inactiveZones.Count > i - this.NumberOfZones)
                {
                    zone = m_inactiveZones[i - this.NumberOfZones];
                }
                if (zone != null)
                {
                    retVal.Add(zone.ToXElement());
                }
            }



            // Each legacy value is written only when it differs from its default, and the
            // LegacyInfo element is added only if at least one value was written.
            XElement legacyRoot = new XElement("LegacyInfo");
            if (_version != 0)
            {
                legacyRoot.Add(new XElement("version", this._version.ToInvariantString()));
            }
            if (!string.IsNullOrEmpty(_name)) //'name' is for internal use only; not displayed, but is stored in profile
            {
                legacyRoot.Add(new XElement("name", this._name));
            }
            if (_circleOverlayData != null && _circleOverlayData.Length > 0)
            {
                legacyRoot.Add(new XElement("circleOverlayData", Convert.ToBase64String(_circleOverlayData))); // four integers: (x, y, r, flags)
            }
            if (_activeZone != 0)
            {
                legacyRoot.Add(new XElement("activeZone", this._activeZone.ToInvariantString()));
            }
            if (legacyRoot.Elements().Any())
            {
                retVal.Add(legacyRoot);
            }

            return retVal;

        }


    }

    #endregion

}
