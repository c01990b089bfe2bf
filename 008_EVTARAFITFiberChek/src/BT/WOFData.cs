/*
 * Builds job records from a folder. Each .wof file yields a WOFData filled from its
 * comma-separated tag lines. Each User_<job>.dat file yields a separate record holding only the
 * job number and the static identifiers. ParseStaticUserXml fills those identifiers into static
 * properties, so it must run before ParseFolder for the .dat records to carry them. ParseLine maps
 * each upper-cased tag onto one property, and the nested WOFAddress splits the ADDRESS value
 * further. Parsing errors are logged, and whatever was built is returned instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Reflection;

namespace EVTARA.FIT.FiberChek.BT
{
    public class WOFData
    {
        /// <summary>
        /// The key is upper-cased before it is matched, so these tags must stay upper-case. The key
        /// is not trimmed, so a space before the comma stops a match.
        /// </summary>
        const string User_Tag = "USER";
        const string Provider_Tag = "PROVIDER";
        const string Address_Tag = "ADDRESS";
        const string Tel_Tag = "TEL";
        const string LineStatus_Tag = "LINE STATUS";
        const string CustTarriff_Tag = "CUST TARIFF";
        const string ProductMnemonic_Tag = "PRODUCT MNEMONIC";
        const string MaintServiceCode_Tag = "MAINT SERVICE CODE";
        const string CAPC_Tag = "CAPC";
        const string RPI_Tag = "RPI INDNOTES";
        const string Exchange_Tag = "EXCHANGE";
        const string CustContact_Tag = "CUSTOMER CONTACT DETAILS";
        const string CustProduct_Tag = "CUSTOMER PRODUCT DETAILS";
        const string EngNotes_Tag = "ENGINEERS NOTES";
        const string RoutingDetails_Tag = "ROUTINGDETAILS";
        const string HazardNotes_Tag = "HAZARDNOTES";
        const string UIN_Tag = "UIN";
        const string CSSID_Tag = "CSSID";
        const string BoatId_Tag = "BOATID";
        const string Version_Tag = "VERSION";

        public string JobNo { get; private set; }
        public string User { get; private set; }
        public string Provider { get; private set; }
        public WOFAddress Address { get; private set; }
        public string Telephone { get; private set; }
        public string LineStatus { get; private set; }
        public string CustTarriff { get; private set; }
        public string ProductMnemonic { get; private set; }
        public string MaintServiceCode { get; private set; }
        public string CAPC { get; private set; }
        public string RPIIndNotes { get; private set; }
        public string Exchange { get; private set; }
        public string CustomerContactDetails { get; private set; }
        public string CustomerProductDetails { get; private set; }
        public string EngineersNotes { get; private set; }
        public string RoutingDetails { get; private set; }
        public string HazardNotes { get; private set; }
        //new fields
        public string uin { get; private set; }
        public string cssid { get; private set; }
        public string boatid { get; private set; }
        public string Version { get; private set; }
        /// <summary>
        /// These values are shared by all instances and set only by ParseStaticUserXml. ParseFolder
        /// copies them into each User_*.dat record.
        /// </summary>
        internal static string StaticUin { get; set; }
        internal static string StaticCssID { get; set; }
        internal static string StaticBoatID { get; set; }
        internal static void ParseStaticUserXml(string filePath)
        {
            try
            {
                // A missing file is skipped silently and leaves the earlier static values
                // untouched.
                if (File.Exists(filePath))
                {
                    XDocument doc = XDocument.Load(filePath);
                    foreach (XElement xe in doc.DescendantNodes().OfType<XElement>())
                    {
                        // Lower-casing every element name lets the lowercase lookups below match
                        // any casing used in the file.
                        xe.Name = xe.Name.ToString().ToLower();
                    }
                    // The UIN is read from the element named ein. A missing element makes Element
                    // return null and .Value throw; the catch logs this, and any values assigned
                    // before that point stay set.
                    StaticUin = doc.Root.Element("ein").Value;
                    StaticCssID = doc.Root.Element("cssid").Value;
                    StaticBoatID = doc.Root.Element("boatid").Value;
                }
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error(ex);
            }
        }
        /// <summary>
        /// Every public instance string property, JobNo included, starts as an empty string, so
        /// unset fields read as "" rather than null. Address is not a string and stays null until
        /// an ADDRESS line is parsed. A property whose set throws is skipped by the empty catch.
        /// </summary>
        public WOFData()
        {
            //Initialize Properties to String.Empty
            foreach (PropertyInfo item in typeof(WOFData).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Where(p => p.PropertyType == typeof(string)))
            {
                try
                {
                    item.SetValue(this, string.Empty, null);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// A null or missing folder gives an empty list. An exception partway through stops the
        /// remaining files, and the records gathered so far are returned.
        /// </summary>
        public static IList<WOFData> ParseFolder(string folderName)
        {
            IList<WOFData> results = new List<WOFData>();
            try
            {
                if (folderName != null && Directory.Exists(folderName))
                {
                    //1)First get parametric data from the *.wof files
                    string[] files = Directory.GetFiles(folderName, "*.wof");
                    foreach (string file in files)
                    {
                        // ParseFile returns null when the file cannot be read, and that result is
                        // added to the list as it is.
                        results.Add(ParseFile(file));
                    }

                    //2)then get static data for each User_<JOBNUMBER>.dat file
                    Regex userFilter = new Regex(@"User_.*\.dat$", RegexOptions.IgnoreCase);
                    // The regex is tested against the full path, and its match value is the part
                    // from User_ through .dat.
                    files = Directory.GetFiles(folderName, "*.dat");
                    foreach (string file in files)
                    {
                        if (userFilter.IsMatch(file))
                        {
                            WOFData u = new WOFData();
                            //get the job number from pattern user_<jobnumber>.dat
                            string fName = userFilter.Match(file).Value;
                            // This drops the 5-character User_ prefix and the 4-character .dat
                            // suffix. User_12345.dat has length 14, so Substring(5, 5) gives
                            // 12345.
                            u.JobNo = fName.Substring(5, fName.Length - 9);

                            // Each static value is copied only when it is non-empty; otherwise the
                            // empty string set by the constructor stays.
                            if (!string.IsNullOrEmpty(StaticUin))
                            {
                                u.uin = StaticUin;
                            }

                            if (!string.IsNullOrEmpty(StaticCssID))
                            {
                                u.cssid = StaticCssID;
                            }

                            if (!string.IsNullOrEmpty(StaticBoatID))
                            {
                                u.boatid = StaticBoatID;
                            }
                            results.Add(u);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error("Error Parsing WOF folder", ex);
            }
            return results;
        }

        /// <summary>
        /// Returns null when the file does not exist or reading throws. Otherwise JobNo is the file
        /// name without extension, for example 12345 for 12345.wof. The fields come from the lines
        /// in order, so a repeated tag keeps its last value.
        /// </summary>
        public static WOFData ParseFile(string fileName)
        {
            WOFData result = null;
            try
            {
                if (File.Exists(fileName))
                {
                    using (TextReader reader = File.OpenText(fileName))
                    {
                        result = new WOFData();
                        result.JobNo = Path.GetFileNameWithoutExtension(fileName);
                        string line = reader.ReadLine();
                        while (line != null)
                        {
                            ParseLine(result, line);
                            line = reader.ReadLine();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FCProCore.Logger.Error("Error Parsing WOF File", ex);
            }
            return result;
        }

        private static void ParseLine(WOFData wofData, string line)
        {
            // Splitting into at most two parts keeps any further commas in the value. ADDRESS,1
            // High St,Town gives key ADDRESS and value 1 High St,Town. Lines without a comma are
            // ignored.
            string[] keyValue = line.Split(new[] { ',' }, 2);
            if (keyValue.Length == 2)
            {
                string key = keyValue[0].ToUpper();
                switch (key)
                {
                    case User_Tag:
                        wofData.User = keyValue[1];
                        break;
                    case Provider_Tag:
                        wofData.Provider = keyValue[1];
                        break;
                    case Address_Tag:
                        wofData.Address = WOFAddress.Parse(keyValue[1]);
                        break;
                    case Tel_Tag:
                        wofData.Telephone = keyValue[1];
                        break;
                    case LineStatus_Tag:
                        wofData.LineStatus = keyValue[1];
                        break;
                    case CustTarriff_Tag:
                        wofData.CustTarriff = keyValue[1];
                        break;
                    case ProductMnemonic_Tag:
                        wofData.ProductMnemonic = keyValue[1];
                        break;
                    case MaintServiceCode_Tag:
                        wofData.MaintServiceCode = keyValue[1];
                        break;
                    case CAPC_Tag:
                        wofData.CAPC = keyValue[1];
                        break;
                    case RPI_Tag:
                        wofData.RPIIndNotes = keyValue[1];
                        break;
                    case Exchange_Tag:
                        wofData.Exchange = keyValue[1];
                        break;
                    case CustContact_Tag:
                        wofData.CustomerContactDetails = keyValue[1];
                        break;
                    case CustProduct_Tag:
                        wofData.CustomerProductDetails = keyValue[1];
                        break;
                    case EngNotes_Tag:
                        wofData.EngineersNotes = keyValue[1];
                        break;
                    case RoutingDetails_Tag:
                        wofData.RoutingDetails = keyValue[1];
                        break;
                    case HazardNotes_Tag:
                        wofData.HazardNotes = keyValue[1];
                        break;
                    case UIN_Tag:
                        wofData.uin = keyValue[1];
                        break;
                    case CSSID_Tag:
                        wofData.cssid = keyValue[1];
                        break;
                    case BoatId_Tag:
                        wofData.boatid = keyValue[1];
                        break;
                    case Version_Tag:
                        wofData.Version = keyValue[1];
                        break;
                    // Unrecognised tags are ignored without error.
                    default:
                        break;
                }
            }
        }
        public class WOFAddress
        {
            /// <summary>
            /// RawAddress keeps the unsplit ADDRESS value even when too few tokens are found to
            /// fill the other parts.
            /// </summary>
            public string RawAddress { get; private set; }
            public string Address1 { get; private set; }
            public string Address2 { get; private set; }
            public string City { get; private set; }
            public string PostalCode1 { get; private set; }
            public string PostalCode2 { get; private set; }

            public static WOFAddress Parse(string address)
            {
                WOFAddress result = new WOFAddress();
                try
                {
                    result.RawAddress = address;
                    // A token is either a run of characters that are neither whitespace nor a
                    // double quote, or a whole quoted string with its quotes kept. A quoted
                    // multi-word part therefore counts as one token.
                    const string pattern = @"(?<match>[^\s\""]+)|(?<match>\""[^\""]*\"")";
                    MatchCollection mc = Regex.Matches(address, pattern);
                    // With fewer than four tokens, the parts other than RawAddress stay null.
                    // Exactly five tokens also fill Address2. Four tokens, or six or more, use
                    // only the first four for Address1, City and the two postal codes. Example: "1
                    // High St" Town AB1 2CD gives Address1 "1 High St" with its quotes, City Town,
                    // PostalCode1 AB1 and PostalCode2 2CD.
                    if (mc.Count >= 4)
                    {
                        int i = 0;
                        result.Address1 = mc[i++].Value;
                        if (mc.Count == 5)
                        {
                            result.Address2 = mc[i++].Value;
                        }
                        result.City = mc[i++].Value;
                        result.PostalCode1 = mc[i++].Value;
                        result.PostalCode2 = mc[i++].Value;
                    }
                }
                catch (Exception ex)
                {
                    FCProCore.Logger.Error("Error Parsing WOF Address", ex);
                }
                return result;
            }
        }
    }
}
