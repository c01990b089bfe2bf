/*
 * Converts between the device's line-oriented profile and connector text and in-memory objects.
 * ProfileKeys supplies the lower-case keywords. UnparseProfileData turns a profile dictionary into
 * lines of the form "key value" or "zon index key value". ParseProfileData reads such text back
 * into a dictionary: top-level values are typed per key, and zone settings go into a nested
 * dictionary keyed by zone index. The writer and the reader each pick keys through their own
 * switch, so a key added to one side must be added to the other for a value to survive a round
 * trip.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Graphix;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Keyword constants compared against input keys after those keys are lower-cased, so every
    /// constant must stay lower case to ever match. Note that maxcoresaturationpercent's text is
    /// "maxcoresaturation" and stop's text is "#stop".
    /// </summary>
    public class ProfileKeys
    {
        public const string schema              = "schema"              ; 
        public const string profilename         = "profilename"         ; 
        public const string profilekind         = "profilekind"         ;
        public const string finddarkscratches   = "finddarkscratches"   ;
        public const string findscratches       = "findscratches"       ;
        public const string fiberkind           = "fiberkind"           ;
        public const string corediam            = "corediam"            ;
        public const string claddingdirtsensitivity="claddingdirtsensitivity";
        public const string claddingchipsensitivity="claddingchipsensitivity";
        public const string ferruledirtsensitivity="ferruledirtsensitivity";
        public const string scratchsensitivity  = "scratchsensitivity"  ;
        public const string maximumscratches    = "maximumscratches"    ;
        public const string claddingdiam        = "claddingdiam"        ;
        /// <summary>
        /// Prefix of every per-zone line, while "zones" is the dictionary key that holds all zones;
        /// ParseProfileData stores it as "Zones", which still matches here after lower-casing.
        /// </summary>
        public const string zon                 = "zon"                 ;
        public const string zones               = "zones"               ;
        public const string name                = "name"                ;
        public const string active              = "active"              ;
        public const string id                  = "id"                  ;
        public const string od                  = "od"                  ;
        public const string maxdirtdiam         = "maxdirtdiam"         ;
        public const string maxdirtarea         = "maxdirtarea"         ;
        public const string mindirtdiam         = "mindirtdiam"         ;
        public const string mindirtarea         = "mindirtarea"         ;
        public const string maxsumdirtdiam      = "maxsumdirtdiam"      ;
        public const string maxsumdirtarea      = "maxsumdirtarea"      ;
        public const string maxnumdirt          = "maxnumdirt"          ;
        public const string maxchipextent       = "maxchipextent"       ;
        public const string maxchipdiam         = "maxchipdiam"         ;
        public const string maxchiparea         = "maxchiparea"         ;
        public const string minchiparea         = "minchiparea"         ;
        public const string minchipdiam         = "minchipdiam"         ;
        public const string minchipextent       = "minchipextent"       ;
        public const string maxsumchipextent    = "maxsumchipextent"    ;
        public const string maxsumchiparea      = "maxsumchiparea"      ;
        public const string maxsumchipdiam      = "maxsumchipdiam"      ;
        public const string maxnumchip          = "maxnumchip"          ;
        public const string maxdefectdiam       = "maxdefectdiam"       ;
        public const string mindefectdiam       = "mindefectdiam"       ;
        public const string maxsumdefectarea    = "maxsumdefectarea"    ;
        public const string maxnumdefect        = "maxnumdefect"        ;
        public const string minscratchwidth     = "minscratchwidth"     ;
        public const string maxnumscratch       = "maxnumscratch"       ;
        public const string maxscratchwidth     = "maxscratchwidth"     ;
        public const string fcprometadata       = "fcprometadata"       ;
        /// <summary>
        /// Written alone on its own line by UnparseProfileData; ParseProfileData has no case for
        /// it, so a "#stop" line is ignored when read back.
        /// </summary>
        public const string stop                = "#stop"               ;
        public const string color               = "color"               ;
        public const string maxcoresaturationpercent = "maxcoresaturation";
        public const string hasexclusionzone    = "hasexclusionzone" ;
        public const string exclusionid         = "exclusionid";
        public const string exclusionod         = "exclusionod";
        public const string profilesort         = "profilesort";
    }

	/// <summary>
	/// Represents a file within the DUT's file storage system
	/// </summary>
	public class SmartFiberFile
	{
		public Byte Type { get; set; }
		public String Name { get; set; }
		public byte[] Data { get; set; }
		/// <summary>
		/// Set to Success by the parameterless constructor, which the two-argument constructor also
		/// runs.
		/// </summary>
		public SmartFiberFileStatus Status { get; set; }

		/// <summary>
		/// Passes the raw Data bytes to SCFMessageProcessor.CreateVideoFrame and returns whatever
		/// frame it builds.
		/// </summary>
		public VideoImage CreateVideoImage()
		{
			return SCFMessageProcessor.CreateVideoFrame(Data);
		}

		public SmartFiberFile()
		{
            Status = SmartFiberFileStatus.Success;
		}

		/// <summary>
		/// Chains to this() so Status starts as Success; Type is left at its default of 0.
		/// </summary>
		public SmartFiberFile(String name, byte[] data) : this()
		{
			Name = name;
			Data = data;
		}

		public override string ToString()
		{
			// Reports a size of 0 when Data is null instead of failing.
			return String.Format("Type = {0}, Name = {1}, Size = {2}, Status = {3}", Type, Name, Data != null ? Data.Length : 0, Status);
		}

		/// <summary>
		/// Builds the connector text: header lines, one FIBER line per entry in Fibers, OFF lines
		/// padding up to index 35, "#stop", then the AuxInfo pairs. For example, 12 fibers give
		/// FIBER 0–11 from the list and FIBER 12–35 as OFF. With 36 or more fibers, no padding is
		/// added.
		/// </summary>
		public static byte[] UnparseConnectorData(SCFConnectorDefinition connector)
		{
			byte[] ret = null;
			using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
			{
				// The name is quoted so that a name containing spaces stays a single token.
				sw.WriteLine("connectorname \"{0}\"", connector.Name);
				sw.WriteLine("schema 0");
				sw.WriteLine("connectorkind {0}", connector.FiberType.ToUpperInvariant());
				sw.WriteLine("numconnectorfibers {0}", connector.Fibers.Count);
				sw.WriteLine("numconnectorcolumns {0}", connector.ColumnCount);
				sw.WriteLine("numconnectorrows {0}", connector.RowCount);
				// The spacing values are written as stored, without scaling.
				sw.WriteLine("columnspacingnm {0}", connector.ColumnSpacingUM);
				sw.WriteLine("rowspacingnm {0}", connector.RowSpacingUM);
				for (int i = 0; i < connector.Fibers.Count; i++)
				{
					sw.WriteLine("FIBER {0} ACTIVE {1}", i, connector.Fibers[i] ? "ON" : "OFF");
				}

				for (int i = connector.Fibers.Count; i < 36; i++)
				{
					sw.WriteLine("FIBER {0} ACTIVE OFF", i);
				}

				sw.WriteLine("#stop");
				// AuxInfo lines follow the "#stop" marker, each written as "key value".
				foreach (var kvp in connector.AuxInfo)
					sw.WriteLine("{0} {1}", kvp.Key, kvp.Value);
				sw.Flush();
				// The writer's invariant culture makes numbers use '.' as the decimal separator;
				// the finished text is returned as UTF-8 bytes.
				ret = Encoding.UTF8.GetBytes(sw.ToString());
			}
			return ret;
		}

		/// <summary>
		/// Writes schema first when present, then walks the keys in dictionary order. Each key
		/// keeps its original casing in the output, but its case is picked from the lower-cased
		/// form. Keys with no case here (schema included) fall to default and are not written
		/// again.
		/// </summary>
		public static byte[] UnparseProfileData(Dictionary<String, Object> profileDict)
		{
			byte[] ret = null;
			using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
			{
				if (profileDict.ContainsKey(ProfileKeys.schema))
					sw.WriteLine("{0} {1}", ProfileKeys.schema, profileDict[ProfileKeys.schema]);
				foreach (String key in profileDict.Keys)
				{
					var lowerCaseKey = key.ToLower();
					switch (lowerCaseKey)
					{
						case ProfileKeys.profilename:
							sw.WriteLine("{0} \"{1}\"", key, profileDict[key]);
							break;
						case ProfileKeys.profilekind:
							// The value must be an integer type for the X format. For example, 810
							// gives "profilekind 0x32A", which ParseProfileData turns back into
							// 810.
							sw.WriteLine("{0} 0x{1:X}", key, profileDict[key]);//Just write value
							break;
						case ProfileKeys.finddarkscratches:
						case ProfileKeys.findscratches:
							// The value is cast to Boolean and written as on/off, the spelling
							// ParseProfileData's fallback accepts.
							sw.WriteLine("{0} {1}", key, ((Boolean)profileDict[key]) ? "on" : "off");
							break;
						case ProfileKeys.fiberkind:
						case ProfileKeys.corediam:
						case ProfileKeys.claddingdirtsensitivity:
						case ProfileKeys.claddingchipsensitivity:
						case ProfileKeys.ferruledirtsensitivity:
						case ProfileKeys.scratchsensitivity:
						case ProfileKeys.maximumscratches:
						case ProfileKeys.claddingdiam:
						case ProfileKeys.maxcoresaturationpercent:
							sw.WriteLine("{0} {1}", key, profileDict[key]);
							break;
                        case ProfileKeys.stop:
							sw.WriteLine("{0}", key);
							break;
						case ProfileKeys.fcprometadata:
							sw.WriteLine("{0} {1}", key, profileDict[key]);
							break;
                        case ProfileKeys.profilesort:
                            // Expects the Dictionary<int, int> that ParseProfileData builds and
                            // writes one line per entry; for example, {3:0, 5:1} gives
                            // "profilesort 3 0" and "profilesort 5 1".
                            var dSort = profileDict[key] as Dictionary<int, int>;
                            foreach (int id in dSort.Keys)
                            {
                                sw.WriteLine("{0} {1} {2}", key, id, dSort[id]);
                            }
                            break;
						case ProfileKeys.zones:
							// Each zone becomes several "zon index key value" lines, one per
							// recognised key in that zone's dictionary.
							var dz = profileDict[key] as Dictionary<int, Dictionary<String, Object>>;
							foreach (int idx in dz.Keys)
							{
								var dzone = dz[idx];
								foreach (String dzKey in dzone.Keys)
								{
									lowerCaseKey = dzKey.ToLower();
									switch (lowerCaseKey)
									{

                                        case ProfileKeys.name:
                                            // The name is quoted, and writing it also writes
                                            // "active on". So a named zone is marked active even
                                            // if its own active entry is written as another line.
                                            sw.WriteLine("{0} {1} {2} \"{3}\"", ProfileKeys.zon, idx, dzKey, dzone[dzKey]);
                                            sw.WriteLine("{0} {1} {2} {3}", ProfileKeys.zon, idx, ProfileKeys.active, "on");
                                            break;
                                        case ProfileKeys.active:
									    case ProfileKeys.id:
									    case ProfileKeys.od:
									    case ProfileKeys.maxdirtdiam:
									    case ProfileKeys.maxdirtarea:
									    case ProfileKeys.mindirtdiam:
									    case ProfileKeys.mindirtarea:
									    case ProfileKeys.maxsumdirtdiam:
									    case ProfileKeys.maxsumdirtarea:
									    case ProfileKeys.maxchipextent:
									    case ProfileKeys.maxchipdiam:
									    case ProfileKeys.maxchiparea:
									    case ProfileKeys.minchiparea:
									    case ProfileKeys.minchipdiam:
									    case ProfileKeys.minchipextent:
									    case ProfileKeys.maxsumchipextent:
									    case ProfileKeys.maxsumchiparea:
									    case ProfileKeys.maxsumchipdiam:
									    case ProfileKeys.maxdefectdiam:
									    case ProfileKeys.mindefectdiam:
									    case ProfileKeys.maxsumdefectarea:
									    case ProfileKeys.minscratchwidth:
									    case ProfileKeys.maxscratchwidth:
									    case ProfileKeys.maxnumchip:
									    case ProfileKeys.maxnumdirt:
									    case ProfileKeys.maxnumscratch:
									    case ProfileKeys.maxnumdefect:
									    case ProfileKeys.exclusionid:
									    case ProfileKeys.exclusionod:
										    // Numeric and other plain values are written
										    // unchanged; for example, zone 1 with od 25 gives "zon
										    // 1 od 25".
										    sw.WriteLine("{0} {1} {2} {3}", ProfileKeys.zon, idx, dzKey, dzone[dzKey]);
										    break;
										case ProfileKeys.hasexclusionzone:
											var bval = dzone[dzKey];
											// A non-Boolean value skips to the next zone key
											// without writing a line.
											if (!(bval is Boolean)) continue;
											sw.WriteLine("{0} {1} {2} {3}", ProfileKeys.zon, idx, dzKey, (bool)bval ? "ON" : "OFF");
											break;
										case ProfileKeys.color:
											if (dzone[dzKey] is Color)
											{
												var col = (Color)dzone[dzKey];
												// Only the low 24 bits are kept, so alpha is dropped
												// and six hex digits are written; for example, ARGB
												// FF00FF00 gives "0x00FF00". Values that are not
												// Color write nothing.
												sw.WriteLine("{0} {1} {2} 0x{3:X6}", ProfileKeys.zon, idx, dzKey, (col.ToArgb() & 0xFFFFFF));
											}
											break;
									}
								}
							}

							//If there are zones in dz then write the remaining ones as off
							for (var idx = dz.Count; idx < 6; idx++)
							{
								sw.WriteLine("{0} {1} {2} {3}", ProfileKeys.zon, idx, ProfileKeys.active, "off");
							}
							break;
						default:
							//Do nothing since the information is already on the device
							break;

					}

				}
				sw.Flush();
				ret = Encoding.UTF8.GetBytes(sw.ToString());
			}
			return ret;
		}

		/// <summary>
		/// Returns a dictionary keyed by each line's first token in its original casing, so callers
		/// must look up keys with the casing used in the text. Unknown keys are dropped, as are
		/// lines whose value fails a TryParse. Repeated keys overwrite earlier values.
		/// </summary>
		public static Dictionary<String, Object> ParseProfileData(byte[] profileData)
		{
			Dictionary<String, Object> ret = new Dictionary<String, Object>();
			var profileStr = Encoding.UTF8.GetString(profileData);
			// StringWriter.WriteLine ends lines with Environment.NewLine. After splitting on '\r',
			// a "\r\n" ending leaves a leading '\n' on the next piece, and the tokenizer skips it
			// as whitespace.
			var lines = profileStr.Split('\r');//Don't bother splitting by \n since there's no way we will ever parse a full profile in a single go
			foreach (var line in lines)
			{
				// Tokens are either runs of characters that are neither quotes nor whitespace, or
				// quoted strings. Match.Value is the whole match, so a quoted token keeps its
				// quotes; this is why name values go through Replace.
				var splits = Regex.Matches(line, @"(?<match>[^""\s]+)|""(?<match>[^""]*)""");
				if (splits.Count > 0)
				{
					var lowerCaseKey = splits[0].Value.ToLower();
					switch (lowerCaseKey)
					{
						case ProfileKeys.profilesort:
                            Dictionary<int, int> d = null;
                            // Repeated profilesort lines collect into one dictionary; a repeated
                            // id keeps the last sort index seen.
                            if (ret.ContainsKey(splits[0].Value))
                                d = ret[splits[0].Value] as Dictionary<int, int>;
                            else
                            {
                                d = new Dictionary<int, int>();
                                ret[splits[0].Value] = d;
                            }

                            // Convert.ToInt32 throws on non-numeric text, unlike the TryParse
                            // cases below.
                            int id = Convert.ToInt32(splits[1].Value);
                            int sortIdx = Convert.ToInt32(splits[2].Value);
                            d[id] = sortIdx;
							break;
						case ProfileKeys.profilename:
							//Value separated with double quotes
							ret[splits[0].Value] = splits[1].Value.Replace("\"", String.Empty);
							break;
						case ProfileKeys.fcprometadata:
						case ProfileKeys.fiberkind:
						case ProfileKeys.schema:
							//values with double quotes will be returned without them.
							ret[splits[0].Value] = splits[1].Value;
							break;
						case ProfileKeys.finddarkscratches:
						case ProfileKeys.findscratches:
							Boolean val;
							// Accepts "true" or "false" first. Otherwise only "on", in any case,
							// yields true, so "off" or any other text gives false.
							if (!Boolean.TryParse(splits[1].Value, out val))
								val = MiscUtils.EqualsIgnoreCase(splits[1].Value, "on");
							ret[splits[0].Value] = val;
							break;
						case ProfileKeys.corediam:
						case ProfileKeys.claddingdirtsensitivity:
						case ProfileKeys.claddingchipsensitivity:
						case ProfileKeys.ferruledirtsensitivity:
						case ProfileKeys.scratchsensitivity:
						case ProfileKeys.claddingdiam:
						case ProfileKeys.maxcoresaturationpercent:
							Double dval;
							// Inside this foreach, continue abandons the whole line.
							// AllowThousands lets "1,250.5" parse as 1250.5.
							if (!Double.TryParse(splits[1].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dval)) continue;
							ret[splits[0].Value] = dval;
							break;
						case ProfileKeys.maximumscratches:
							Int32 ival;
							// Unlike the Double cases, this parse uses the current culture.
							if (!Int32.TryParse(splits[1].Value, out ival)) continue;
							ret[splits[0].Value] = ival;
							break;
						case ProfileKeys.profilekind:
							Int32 profKind;
							var profKindStr = splits[1].Value;
							// The 0x prefix is stripped because NumberStyles.HexNumber does not
							// accept it; "0x32A" becomes "32A" and parses as 810.
							if (profKindStr.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
								profKindStr = profKindStr.Substring(2);
							//Note NumberStyles flag used to parse 0x32A
							if (!Int32.TryParse(profKindStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out profKind)) continue;
							ret[splits[0].Value] = profKind;
							break;
						case ProfileKeys.zon:
							// A zone line needs four tokens (zon, index, key, value). Shorter
							// lines are skipped, and a non-numeric index makes int.Parse throw.
							if (splits.Count < 4) continue;
							int zIdx = int.Parse(splits[1].Value);
							// Zones are stored under "Zones", created on the first zon line; each
							// index gets its own dictionary on first sight.
							if (!ret.ContainsKey("Zones"))
								ret.Add("Zones", new Dictionary<int, Dictionary<String, Object>>());
							var dz = ret["Zones"] as Dictionary<int, Dictionary<String, Object>>;
							if (!dz.ContainsKey(zIdx))
								dz[zIdx] = new Dictionary<String, Object>();
							var zone = dz[zIdx];
							lowerCaseKey = splits[2].Value.ToLower();
							switch (lowerCaseKey)
							{
								case ProfileKeys.name:
									zone[splits[2].Value] = splits[3].Value.Replace("\"", String.Empty);
									break;
								case ProfileKeys.color:
									// Parsed as hex with 0 passed as the fallback, then OR-ed with
									// 0xFF000000 to force full opacity; "0x00FF00" becomes ARGB
									// FF00FF00.
									zone[splits[2].Value] = Color.FromArgb(MiscUtils.TryParseHexInt(splits[3].Value, 0) | unchecked((int)0xFF000000));
									break;
								case ProfileKeys.active:
									// Active is kept as its raw text, such as "on" or "off", not
									// as a Boolean like hasexclusionzone.
									zone[splits[2].Value] = splits[3].Value;
									break;
								case ProfileKeys.hasexclusionzone:
									zone[splits[2].Value] = MiscUtils.EqualsIgnoreCase(splits[3].Value, "on");
									break;
								//Double zone values
								case ProfileKeys.id:
								case ProfileKeys.od:
								case ProfileKeys.maxdirtdiam:
								case ProfileKeys.maxdirtarea:
								case ProfileKeys.mindirtdiam:
								case ProfileKeys.mindirtarea:
								case ProfileKeys.maxsumdirtdiam:
								case ProfileKeys.maxsumdirtarea:
								case ProfileKeys.maxchipextent:
								case ProfileKeys.maxchipdiam:
								case ProfileKeys.maxchiparea:
								case ProfileKeys.minchiparea:
								case ProfileKeys.minchipdiam:
								case ProfileKeys.minchipextent:
								case ProfileKeys.maxsumchipextent:
								case ProfileKeys.maxsumchiparea:
								case ProfileKeys.maxsumchipdiam:
								case ProfileKeys.maxdefectdiam:
								case ProfileKeys.mindefectdiam:
								case ProfileKeys.maxsumdefectarea:
								case ProfileKeys.minscratchwidth:
								case ProfileKeys.maxscratchwidth:
								case ProfileKeys.exclusionid:
								case ProfileKeys.exclusionod:
									// NumberStyles.Any also accepts signs, thousands separators,
									// exponents and currency symbols; a value that still fails
									// drops the line.
									if (!Double.TryParse(splits[3].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out dval)) continue;
									zone[splits[2].Value] = dval;
									break;
								case ProfileKeys.maxnumchip:
								case ProfileKeys.maxnumdirt:
								case ProfileKeys.maxnumscratch:
								case ProfileKeys.maxnumdefect:
									// Counts are Int32, and the same NumberStyles.Any rules apply
									// here as for the Double values.
									if (!Int32.TryParse(splits[3].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out ival)) continue;
									zone[splits[2].Value] = ival;
									break;
							}
							break;
					}
				}
			}
			return ret;
		}
	}
}
