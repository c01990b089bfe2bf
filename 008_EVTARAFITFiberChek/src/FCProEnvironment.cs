/*
 * Keeps application settings in the process environment variables, storing each as an
 * invariant-culture string and converting it back on read using a per-name TypeCode. Load reads
 * Environment.xml into name/value/type entries and writes each name not already present in the
 * environment. It then reads BuildProperties.ini, settles AppVersion and exports the build data,
 * and finally copies UserConfig.ini entries straight into the environment. Two case-insensitive
 * maps hold the types: _knownTypeMap holds defaults seeded in the static constructor, and
 * _varTypeMap records names written through this class and wins on lookup. Because the setters
 * refuse any name already in _varTypeMap, each variable can be set only once through this API.
 * Load must run before BuildProperties, BuildType, BuildVersionName, InstalledFeaturePacks or
 * AppVersion hold anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using System.Globalization;
using EVTARA.FIT.FiberChek.Diagnostics;

namespace EVTARA.FIT.FiberChek
{
    public static class FCProEnvironment
    {
        public static class KnownVariables
        {
            #region Fields

            public const string IsBTEdition = "IsBTEdition";
            public const string IsScratchArtifactEdition = "IsScratchArtifactEdition";
            public const string SyncAgentPath = "SyncAgentPath";
            public const string IsMfgEdition = "IsMfgEdition";
            public const string IsDemoMode = "IsDemoMode";
            public const string DisablePlugins = "DisablePlugins";
            public const string IsInDevEnvironment = "IsInDevEnvironment";
            public const string InstallDirectory = "InstallDirectory";
            public const string AppDataDirectory = "AppDataDirectory";
            public const string IsFirstTimeRunning = "IsFirstTimeRunning";
            public const string AppVersion = "AppVersion";
            public const string PluginDirectory = "PluginDirectory";
            public const string IsAutomationHosted = "IsAutomationHosted";
            public const string IsLegacyAutomationHosted = "IsLegacyAutomationHosted";
            public const string JobDefinitionsDirectory = "JobDefinitionsDirectory";
            public const string JobsWIPDirectory = "JobsWIPDirectory";
            public const string IsATTEdition = "IsATTEdition";
            /// <summary>
            /// Holds the 17 constant names, in the order GetFields returns them; it is filled once
            /// by the static constructor.
            /// </summary>
            private static readonly string[] _All;

            static KnownVariables()
            {
                // GetFields with no binding flags returns only public fields, so the private _All
                // is left out and every const name is collected; consts are static, so
                // GetValue(null) reads them.
                var fields = typeof(KnownVariables).GetFields();
                List<string> fieldVals = new List<string>();
                foreach (var f in fields)
                {
                    fieldVals.Add(f.GetValue(null) as string);
                }
                _All = fieldVals.ToArray();
            }
            #endregion
            public static string[] GetAll()
            {
                //arrays are not immutable
                var all = new string[_All.Length];
                Array.Copy(_All, all, all.Length);
                return all;
            }
        }

        /// <summary>
        /// Types of variables written through PrivateSetValue; a name present here is treated as
        /// already set by SetString and SetBool.
        /// </summary>
        static IDictionary<string, TypeCode> _varTypeMap;
        /// <summary>
        /// Fallback types used when a name is not in _varTypeMap; LoadFrom also overwrites entries
        /// for names that already exist in the environment.
        /// </summary>
        static IDictionary<string, TypeCode> _knownTypeMap;

        static FCProEnvironment()
        {
            _varTypeMap = new Dictionary<string, TypeCode>(new CaseInsensitiveStringComparer());
            _knownTypeMap = new Dictionary<string, TypeCode>(new CaseInsensitiveStringComparer());
            // Only booleans are seeded; any other name without an entry reads back as a plain
            // string (TypeCode.Object).
            _knownTypeMap.Add(KnownVariables.DisablePlugins, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsBTEdition, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsDemoMode, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsMfgEdition, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsScratchArtifactEdition, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsAutomationHosted, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsLegacyAutomationHosted, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsInDevEnvironment, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsFirstTimeRunning, TypeCode.Boolean);
            _knownTypeMap.Add(KnownVariables.IsATTEdition, TypeCode.Boolean);
        }

        public static bool Load()
        {
            // Returns at once after a successful load, so the files are read at most once per
            // successful run.
            if (IsLoaded)
                return true;

            try
            {
                // Relative path, so it is resolved against the current working directory; a
                // missing file just skips the XML step.
                var configFile = "Environment.xml";
                if (File.Exists(configFile))
                {
                    LoadFrom(XDocument.Load(configFile));
                    IsLoaded = true;
                }

                // Splits the comma list and trims each part, e.g. "ATT, VZ" gives ["ATT", "VZ"];
                // when the variable is unset, "" splits into a single empty entry.
                InstalledFeaturePacks = new ReadOnlyCollection<string>((from s in (GetString("InstalledFeaturePacks") ?? "").Split(',') select s.Trim()).ToArray());

                BuildProperties = new EVTARA.FIT.DotNetCommons.Collections.ReadOnlyDictionary<string, string>(File.Exists(@"BuildProperties.ini") ? MiscUtils.ReadKVPFile(@"BuildProperties.ini") : new Dictionary<string, string>());
                BuildType = FCProAppInfo.GetBuildType(BuildProperties);
                // AppVersion is in _varTypeMap only when Environment.xml supplied it and the
                // environment lacked it, so it is parsed from the variable just written; using the
                // setter there would throw because the name is already set.
                if (AppVersion == null && _varTypeMap.ContainsKey(KnownVariables.AppVersion))
                    _appVersion = new Version(Environment.GetEnvironmentVariable(KnownVariables.AppVersion));
                else if (AppVersion == null)
                    AppVersion = new Version(BuildProperties["Version"]);
                BuildVersionName = FCProAppInfo.GetBuildVersionName(BuildProperties, AppVersion);
                
                // Exports the build data so anything reading the environment, including child
                // processes, sees it; a key "Version" becomes "BuildProperties.Version".
                Environment.SetEnvironmentVariable("BuildVersionName", BuildVersionName);
                foreach (var kvp in BuildProperties)
                {
                    Environment.SetEnvironmentVariable("BuildProperties." + kvp.Key, kvp.Value);
                }


                // These entries bypass the type maps and the set-once check, and because they come
                // last they overwrite values written from Environment.xml.
                var userConfigFile = "UserConfig.ini";
                if (File.Exists(userConfigFile))
                {
                    foreach (var kvp in MiscUtils.ReadKVPFile(userConfigFile))
                    {
                        Environment.SetEnvironmentVariable(kvp.Key, kvp.Value);
                    }
                }

                // An ATT edition without the ATT feature pack is forced back to STD; IsATTEdition
                // reads the Edition variable, so it returns false afterwards.
                if ( !InstalledFeaturePacks.Contains("ATT") && IsATTEdition)
                    Environment.SetEnvironmentVariable("Edition", "STD");

                IsLoaded = true;
            }
            catch (Exception ex)
            {
                // Variables already written before the failure stay in the environment; IsLoaded
                // is reset even if the XML step had set it.
                System.Console.WriteLine(ex);
                IsLoaded = false;
            }
            return IsLoaded;
        }

        /// <summary>
        /// Root attributes take their type only from _knownTypeMap. Child elements are read after
        /// them, so an element with the same name replaces an attribute entry. An element may
        /// declare Type or type, parsed case-insensitively as a TypeCode name such as "Int32"; a
        /// name that fails to parse leaves Object and does not fall back to _knownTypeMap.
        /// </summary>
        private static void LoadFrom(XDocument xdoc)
        {

            Dictionary<string, Pair<string, TypeCode>> dict = new Dictionary<string, Pair<string, TypeCode>>();
            foreach (var a in xdoc.Root.Attributes())
            {
                TypeCode type = TypeCode.Object;
                if (_knownTypeMap.ContainsKey(a.Name.LocalName))
                {
                    type = _knownTypeMap[a.Name.LocalName];
                }
                dict[a.Name.LocalName] = new Pair<string,TypeCode>(a.Value,type);
            }
            foreach (var element in xdoc.Root.Elements())
            {
                TypeCode type = TypeCode.Object;
                var ta = (element.Attribute("Type") ?? element.Attribute("type"));
                if (ta != null)
                {
                    try
                    {
                        type = (TypeCode)Enum.Parse(typeof(TypeCode), ta.Value, true);
                    }
                    catch
                    {
                    }
                }
                else if (_knownTypeMap.ContainsKey(element.Name.LocalName))
                {
                    type = _knownTypeMap[element.Name.LocalName];
                }
                dict[element.Name.LocalName] = new Pair<string, TypeCode>(element.Value, type);
            }
            LoadFrom(dict);
            
        }

        /// <summary>
        /// A name already in the process environment keeps its existing value; only its type is
        /// recorded in _knownTypeMap so later reads convert that string. Every other name is
        /// converted and written; a value that cannot convert, e.g. "yes" for Boolean, is not
        /// written at all.
        /// </summary>
        private static void LoadFrom(IDictionary<string,Pair<string,TypeCode>> dict)
        {
            var existingvars = Environment.GetEnvironmentVariables();
            foreach (var name in dict.Keys)
            {
                if (existingvars.Contains(name))
                {
                    _knownTypeMap[name] = dict[name].Item2;
                }
                else
                {
                    var data = dict[name];
                    var ovalue = data.Item1;
                    var type = data.Item2;
                    try
                    {
                        // With TypeCode.Object the string is returned unchanged, so untyped
                        // entries are stored as given.
                        var value = Convert.ChangeType(ovalue, type, CultureInfo.InvariantCulture);
                        PrivateSetValue(name, value, type);
                    }
                    catch
                    {
                        //not an error. just skip setting the variable
                    }

                }
            }            
        }

        /// <summary>
        /// The type is recorded before the write, so a name counts as set for SetString and SetBool
        /// even when the value is null; a boolean true is stored as "True".
        /// </summary>
        private static void PrivateSetValue(string name, object value, TypeCode type)
        {
            _varTypeMap[name] = type; //update var type
            var sValue = Convert.ToString(value, CultureInfo.InvariantCulture);
            Environment.SetEnvironmentVariable(name, sValue);
        }

        /// <summary>
        /// Type lookup order is _varTypeMap, then _knownTypeMap, then Object. An unset variable
        /// yields null and an empty one yields the raw string; a failed conversion also yields
        /// null, e.g. "1" typed Boolean fails bool parsing and returns null.
        /// </summary>
        private static object PrivateGetValue(string name)
        {
            object value = null;
            TypeCode type = TypeCode.Object;
            if (_varTypeMap.ContainsKey(name))
                type = _varTypeMap[name];
            else if (_knownTypeMap.ContainsKey(name))
                type = _knownTypeMap[name];

            var ovalue = Environment.GetEnvironmentVariable(name);
            if (type != TypeCode.Object && !string.IsNullOrEmpty(ovalue))
            {
                try
                {
                    value = Convert.ChangeType(ovalue, type, CultureInfo.InvariantCulture);
                }
                catch
                {
                }
            }
            else
            {
                value = ovalue;
            }
            return value;
        }

        #region Public API

        /// <summary>
        /// Use only for names typed Object: a typed value that converts comes back boxed, e.g. a
        /// Boolean "True", and the cast throws InvalidCastException.
        /// </summary>
        public static string GetString(string name)
        {
            return (string) PrivateGetValue(name);
        }

        /// <summary>
        /// Unset, unconvertible or non-boolean values give false; a string value is passed to
        /// MiscUtils.TryParseBool with false as the default.
        /// </summary>
        public static bool GetBool(string name)
        {
            var ovalue = PrivateGetValue(name);
            if (ovalue == null)
                return false;
            if (ovalue is bool)
                return (bool) ovalue;
            if (ovalue is string)
                return MiscUtils.TryParseBool(MiscUtils.Cast<string>(ovalue), false);
            return false;
        }

        public static void SetString(string name, string value)
        {
            // Only names recorded in _varTypeMap are refused; a variable that exists in the
            // environment but was not written by this class is overwritten.
            if (_varTypeMap.ContainsKey(name))
                throw new System.InvalidOperationException(string.Format("Cannot set the variable named {0} becuase it already has a value.", name));
            PrivateSetValue(name, value, TypeCode.Object);
        }

        public static void SetBool(string name, bool value)
        {
            if (_varTypeMap.ContainsKey(name))
                throw new System.InvalidOperationException(string.Format("Cannot set the variable named {0} becuase it already has a value.", name));
            PrivateSetValue(name, value, TypeCode.Boolean);
        }

        public static bool IsVariableSet(string variableName)
        {
            // Checks the raw environment only, so values from UserConfig.ini or the parent process
            // count too.
            return Environment.GetEnvironmentVariables().Contains(variableName);
        }

        public static bool IsLoaded { get; private set; }

        public static bool IsBTEdition
        {
            get
            {
                // Reads the Edition variable, not the IsBTEdition name, and compares
                // case-insensitively; the same holds for the ATT and VZ checks below.
                return string.Equals(GetString("Edition"), "BT", StringComparison.OrdinalIgnoreCase);
            }
        }

        public static bool IsScratchArtifactEdition
        {
            get
            {
                return GetBool(KnownVariables.IsScratchArtifactEdition);
            }
        }

        public static string SyncAgentPath
        {
            get
            { 
                return GetString(KnownVariables.SyncAgentPath); 
            }
        }

        public static bool IsMfgEdition
        {
            get
            {
                return GetBool(KnownVariables.IsMfgEdition);
            }
        }

        public static bool IsDemoMode
        {
            get
            {
                return GetBool(KnownVariables.IsDemoMode);
            }
        }

        public static bool DisablePlugins
        {
            get
            {
                return GetBool(KnownVariables.DisablePlugins);
            }
        }

        public static bool IsInDevEnvironment
        {
            get
            {
                return GetBool(KnownVariables.IsInDevEnvironment);
            }
            set
            {
                SetBool(KnownVariables.IsInDevEnvironment, value);
            }
        }

        public static string InstallDirectory
        {
            get
            {
                return GetString(KnownVariables.InstallDirectory);
            }
            set
            {
                SetString(KnownVariables.InstallDirectory, value);
            }
        }

        public static string AppDataDirectory
        {
            get
            {
                return GetString(KnownVariables.AppDataDirectory);
            }
            set
            {
                SetString(KnownVariables.AppDataDirectory, value);
            }
        }

        public static bool IsFirstTimeRunning
        {
            get
            {
                return GetBool(KnownVariables.IsFirstTimeRunning);
            }
            set
            {
                SetBool(KnownVariables.IsFirstTimeRunning, value);
            }
        }

        /// <summary>
        /// Cached parsed version; only the setter and Load write it, so it stays null until one of
        /// them runs.
        /// </summary>
        private static Version _appVersion = null;
        public static Version AppVersion
        {
            get
            {
                return _appVersion;
            }
            set
            {
                // Written to the environment before caching, so when SetString throws on a second
                // assignment the cached version is left unchanged.
                SetString(KnownVariables.AppVersion, value.ToString(4));
                _appVersion = value;
            }
        }

        public static string PluginDirectory
        {
            get
            {
                return GetString(KnownVariables.PluginDirectory);
            }
            set
            {
                SetString(KnownVariables.PluginDirectory, value);
            }
        }

        public static bool IsAutomationHosted
        {
            get { return GetBool(KnownVariables.IsAutomationHosted); }
            set { SetBool(KnownVariables.IsAutomationHosted, value); }
        }

        public static bool IsLegacyAutomationHosted
        {
            get { return GetBool(KnownVariables.IsLegacyAutomationHosted); }
            set { SetBool(KnownVariables.IsLegacyAutomationHosted, value); }
        }

        public static string JobDefinitionsDirectory
        {
            get { return GetString(KnownVariables.JobDefinitionsDirectory); }
            set { SetString(KnownVariables.JobDefinitionsDirectory, value); }
        }


        public static string JobsWIPDirectory
        {
            get
            {
                return GetString(KnownVariables.JobsWIPDirectory); 
            }
            set { SetString(KnownVariables.JobsWIPDirectory, value); }
        }

        public static bool IsATTEdition
        {
            get
            {
                return string.Equals(GetString("Edition"), "ATT", StringComparison.OrdinalIgnoreCase);
            }
        }

        public static bool IsVerizonEdition
        {
            get
            {
                return string.Equals(GetString("Edition"), "VZ", StringComparison.OrdinalIgnoreCase);
            }
        }

        public static string EditionCode
        {
            get
            {
                var ed = GetString("Edition");
                // An unset, empty or whitespace-only Edition reports STD, matching the value Load
                // forces when the ATT pack is missing.
                if (MiscUtils.IsNullOrWhiteSpace(ed))
                    ed = "STD";
                return ed;
            }
        }

        /// <summary>
        /// Assigned only by Load; the BuildProperties.ini file is optional and an empty dictionary
        /// is used when it is absent.
        /// </summary>
        public static EVTARA.FIT.DotNetCommons.Collections.ReadOnlyDictionary<string, string> BuildProperties { get; private set; }

        public static BuildType BuildType { get; private set; }

        public static string BuildVersionName { get; private set; }

        public static ReadOnlyCollection<string> InstalledFeaturePacks { get; private set; }

        #endregion
    }
}
