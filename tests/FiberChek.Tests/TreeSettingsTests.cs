using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Config;
using XmlObjectMapping.TreeSettings;
using Xunit;

namespace FiberChek.Tests
{
    public class TreeSettingsTests
    {
        /// <summary>
        /// Holds only two OPM values; everything else it lacks keeps its default.
        /// </summary>
        private const string ChangedConfig =
            "<FCProAppConfig><OPM><AvailableAutoLogIntervals><TimeSpan>00:00:10</TimeSpan><TimeSpan>01:00:00</TimeSpan></AvailableAutoLogIntervals>" +
            "<ButtonHoldDurMS>3500</ButtonHoldDurMS></OPM></FCProAppConfig>";

        // The config file read from disk keeps its values through a save and a new load; what it doesn't hold keeps the defaults.
        [Fact]
        public void ConfigSavedToXmlLoadsBackWithItsValues()
        {
            // GetTempFileName creates an empty file, overwritten at once.
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, ChangedConfig);
                // Loads from the file and saves over the same path, so the second load reads what
                // ToXElement wrote.
                new FCProAppConfig(path).ToXElement().Save(path);

                var loaded = new FCProAppConfig(path);

                Assert.Equal(new[] { TimeSpan.FromSeconds(10), TimeSpan.FromHours(1) }, loaded.OPM.AvailableAutoLogIntervals);
                Assert.Equal(3500, loaded.OPM.ButtonHoldDurMS);
                // Not in the file, so it stays at the default, 1000.
                Assert.Equal(1000, loaded.OPM.BriefButtonPressDurMS);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // A setup page edits a clone; only copying it back changes the settings and tells their listeners which leaf changed.
        [Fact]
        public void EditedCloneReachesTheSettingsOnlyWhenCopiedBack()
        {
            var settings = new FCProAppConfig();
            var changes = new List<string>();
            settings.SettingChanged += (sender, pathToLeaf) => changes.Add(pathToLeaf);

            var clone = settings.CloneBranch();
            // Loading into the clone raises nothing on settings, which is why changes is still
            // empty.
            clone.FromXElement(XElement.Parse(ChangedConfig));
            Assert.Empty(changes);
            Assert.Equal(2000, settings.OPM.ButtonHoldDurMS);

            // Copying back reports each changed leaf by its dotted path, e.g.
            // "OPM.ButtonHoldDurMS".
            settings.CopyBranchFrom(clone);
            Assert.Equal(3500, settings.OPM.ButtonHoldDurMS);
            Assert.Equal(2, settings.OPM.AvailableAutoLogIntervals.Count);
            Assert.Contains("OPM.ButtonHoldDurMS", changes);
        }
    }
}
