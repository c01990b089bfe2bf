using System;
using System.Globalization;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using Xunit;

namespace FiberChek.Tests
{
    public class SetupTests
    {
        // Settings > OPM: the page edits a copy; only committing writes it to the OPM and reporting settings.
        [Fact]
        public void OPMSoftwareSetupWritesSettingsOnCommitOnly()
        {
            var settings = new FCMobileSettings();
            settings.OPM.LogFileBaseName = "OPMLog";
            settings.Reporting.LinkOPMWithReport = false;
            var setup = new OPMSoftwareSetup(new DictionaryEventScope(new NullLoggerFactory()), new NullLoggerFactory(),
                settings.OPM, settings.Reporting, new string[0]);
            string changed = null;
            setup.PropertyChanged += (s, e) => changed = e.PropertyName;

            setup.Settings.LogFileBaseName = "Site7";
            setup.Settings.AutoLoggingInterval = TimeSpan.FromMinutes(5);
            setup.LinkOPMWithReport = true;
            Assert.Equal("LinkOPMWithReport", changed);
            Assert.StartsWith("Site7_", setup.LogFileNamePreview);
            Assert.Equal("OPMLog", settings.OPM.LogFileBaseName);
            Assert.False(settings.Reporting.LinkOPMWithReport);

            setup.CommitChanges();
            Assert.Equal("Site7", settings.OPM.LogFileBaseName);
            Assert.Equal(TimeSpan.FromMinutes(5), settings.OPM.AutoLoggingInterval);
            Assert.True(settings.Reporting.LinkOPMWithReport);
        }

        // Settings > Language: committing another language keeps it in the UI settings and switches the texts.
        [Fact]
        public void LanguageSetupCommitSwitchesLanguage()
        {
            var scope = new DictionaryEventScope(new NullLoggerFactory());
            var settings = new FCMobileSettings();
            var manager = new LocalizationManager(scope, settings);
            var english = manager.AvailableCultures.Single(c => c.Name == "en");
            manager.UseSystemCulture = false;
            manager.TrySetSelectedCulture(english);
            CultureInfo changedTo = null;
            scope.GetEvent<CultureInfo>(EventIDs.Application.LanguageChanged).AddHandler(c => changedTo = c);
            try
            {
                var setup = new LanguageSetup(scope, new NullLoggerFactory(), settings, new RuntimePropertyScope(), manager);
                setup.SelectedLanguage = setup.Languages.Single(c => c.Name == "de");
                setup.UsePCDefault = false;
                Assert.Equal("No", "No".Localize());

                setup.CommitChanges();
                Assert.Equal("de", settings.Culture);
                Assert.Equal("de", manager.SelectedCulture.Name);
                Assert.Equal("de", changedTo.Name);
                Assert.Equal("Nein", "No".Localize());
            }
            finally
            {
                manager.TrySetSelectedCulture(english);
            }
        }
    }
}
