/*
 * Collects Android device details into string dictionaries: manufacturer and model, API level,
 * device ID, every public static string property of Build and Build.VERSION, and display metrics.
 * Each Get method has an overload that creates a new dictionary and fills it by calling the
 * overload that takes a caller-supplied dictionary, so several groups can be merged into one
 * dictionary. Each value is read in its own try block, so a failure is logged (if a logger is
 * given) and skipped while the other values are still collected. Entries are added with Add, so a
 * key already in the dictionary throws, and that throw is caught and logged like any other
 * failure.
 */
namespace EVTARA.FIT.FiberChek.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Android.OS;
    using Android.Runtime;

    using log4net;

    using EVTARA.FIT.DotNetCommons;

    /// <summary>
    /// For Android, includes only Android-specific info, not .NET info.
    /// </summary>
    public static class SystemInfo
    {
        /// <summary>
        /// Returns a fresh dictionary filled by the overload below; with a null Logger, failures
        /// are skipped without any record.
        /// </summary>
        public static IDictionary<string, string> GetGeneralInfo(ILog Logger = null)
        {
            var info = new Dictionary<string, string>();
            GetGeneralInfo(info, Logger);
            return info;
        }

        public static void GetGeneralInfo(IDictionary<string, string> info, ILog Logger)
        {
            // Joins manufacturer and model with one space into a single entry.
            try { info.Add("Model", Build.Manufacturer + " " + Build.Model); }
            catch (Exception e)
                {
                if (Logger != null)
                    Logger.Error("Error getting Build Manufacturer and Model", e);
                }

            // Casts the SdkInt enum to its integer and formats it with the invariant culture, so
            // the value does not depend on the device locale.
            try { info.Add("API Level", ((int) Build.VERSION.SdkInt).ToInvariantString()); }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error getting Build API Level", e);
            }

            // Device ID and the internal flag share one try block, so if reading MachineID throws,
            // IsInternalDevice is not checked or added either.
            try
            {
                info.Add("Device ID", FCProAppInfo.MachineID.ToString().ToUpperInvariant());
                // The flag is only added when true; callers should treat a missing key as not
                // internal or unknown.
                if (FCProAppInfo.IsInternalMachine)
                    info.Add("IsInternalDevice", "true");
            }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error getting FCProAppInfo.MachineID", e);
            }
        }

        public static IDictionary<string, string> GetBuildInfo(ILog Logger = null)
        {
            var info = new Dictionary<string, string>();
            GetBuildInfo(info, Logger);
            return info;
        }

        public static void GetBuildInfo(IDictionary<string, string> info, ILog Logger)
        {
            PropertyInfo[] props = null;

            try
            {
                // Sorting by name makes the properties get visited in the same order on every
                // call.
                props = typeof(Build).GetProperties(BindingFlags.Static | BindingFlags.Public).OrderBy(p => p.Name).ToArray();
            }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error reflecting on Android.OS.Build properties", e);
                // If reflection fails, this method adds nothing at all.
                return;
            }

            foreach (var prop in props)
            {
                // Only string-typed properties are copied; properties of every other type are
                // skipped.
                if (prop.PropertyType != typeof(string))
                    continue;

                var name = prop.Name;

                try
                {
                    // The null target works because the properties are static; the as-cast means a
                    // null value is stored as a null entry rather than rejected.
                    var val = prop.GetValue(null, null) as string;
                    // If a key is already present in the caller's dictionary, Add throws, and only
                    // that property is logged and skipped.
                    info.Add(name, val);
                }
                catch (Exception e)
                {
                    if (Logger != null)
                        Logger.Error("Error getting Android.OS.Build property " + name, e);
                }
            }
        }

        public static IDictionary<string, string> GetOSInfo(ILog Logger = null)
        {
            var info = new Dictionary<string, string>();
            GetOSInfo(info, Logger);
            return info;
        }

        public static void GetOSInfo(IDictionary<string, string> info, ILog Logger)
        {
            // Uses the same "API Level" key as GetGeneralInfo, so running both into one dictionary
            // makes this Add throw and get logged.
            try { info.Add("API Level", ((int) Build.VERSION.SdkInt).ToInvariantString()); }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error getting Build API Level", e);
            }

            PropertyInfo[] props = null;

            try
            {
                // Reads Build.VERSION the same way GetBuildInfo reads Build: public static string
                // properties in name order.
                props = typeof(Build.VERSION).GetProperties(BindingFlags.Static | BindingFlags.Public).OrderBy(p => p.Name).ToArray();
            }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error reflecting on Android.OS.Build.VERSION properties", e);
                return;
            }

            foreach (var prop in props)
            {
                if (prop.PropertyType != typeof(string))
                    continue;

                var name = prop.Name;

                try
                {
                    var val = prop.GetValue(null, null) as string;
                    info.Add(name, val);
                }
                catch (Exception e)
                {
                    if (Logger != null)
                        Logger.Error("Error getting Android.OS.Build.VERSION property " + name, e);
                }
            }
        }

        public static IDictionary<string, string> GetDisplayInfo(Android.Content.Context context, ILog Logger = null)
        {
            var info = new Dictionary<string, string>();
            GetDisplayInfo(context, info, Logger);
            return info;
        }

        public static void GetDisplayInfo(Android.Content.Context context, IDictionary<string, string> info, ILog Logger)
        {
            // The metrics object is created before the lookup, so if the lookup fails the entries
            // below are still added from the unfilled object instead of being skipped.
            var metrics = new Android.Util.DisplayMetrics();

            // GetRealMetrics reports the full physical display size, including areas used by
            // system decorations, rather than the app's usable area.
            try { context.GetSystemService(global::Android.Content.Context.WindowService).JavaCast<Android.Views.IWindowManager>().DefaultDisplay.GetRealMetrics(metrics); }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error getting DisplayMetrics", e);
            }

            try { info.Add("Width", metrics.WidthPixels.ToInvariantString()); }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error getting displayMetrics.WidthPixels", e);
            }

            try { info.Add("Height", metrics.HeightPixels.ToInvariantString()); }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error getting displayMetrics.HeightPixels", e);
            }

            // Density is the logical scale factor and DensityDpi the density bucket, while Xdpi
            // and Ydpi below are the physical pixels per inch on each axis.
            try { info.Add("Density", metrics.Density.ToInvariantString()); }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error getting displayMetrics.Density", e);
            }

            try { info.Add("Density DPI", metrics.DensityDpi.ToInvariantString()); }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error getting displayMetrics.DensityDpi", e);
            }

            try { info.Add("Actual DPI X", metrics.Xdpi.ToInvariantString()); }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error getting displayMetrics.Xdpi", e);
            }

            try { info.Add("Actual DPI Y", metrics.Ydpi.ToInvariantString()); }
            catch (Exception e)
            {
                if (Logger != null)
                    Logger.Error("Error getting displayMetrics.Ydpi", e);
            }
        }
    }
}
