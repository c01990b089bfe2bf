/*
 * Exercises LocalizationManager and the string Localize helpers. Switching the selected culture
 * changes what Localize returns everywhere, keeps the choice in FCMobileSettings and raises
 * LanguageChanged on the event scope. Keys without a translation come back as themselves, with
 * their placeholders filled.
 */
using System.Globalization;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using Xunit;

namespace FiberChek.Tests
{
    public class LocalizationTests
    {
        // Settings > Language: another language changes the texts, and the screens hear of it to rebuild.
        [Fact]
        public void LanguageChangeTranslatesTextsAndRaisesLanguageChanged()
        {
            var scope = new DictionaryEventScope(new NullLoggerFactory());
            var settings = new FCMobileSettings();
            var manager = new LocalizationManager(scope, settings);
            manager.UseSystemCulture = false;
            var english = manager.AvailableCultures.Single(c => c.Name == "en");
            // Starts from English so the first Localize check has a known baseline. The handler is
            // attached afterwards, so it records only the switch to German.
            manager.TrySetSelectedCulture(english);
            CultureInfo changedTo = null;
            scope.GetEvent<CultureInfo>(EventIDs.Application.LanguageChanged).AddHandler(c => changedTo = c);
            try
            {
                Assert.Equal("No", "No".Localize());
                Assert.True(manager.TrySetSelectedCulture(manager.AvailableCultures.Single(c => c.Name == "de")));
                Assert.Equal("de", changedTo.Name);
                Assert.Equal("Nein", "No".Localize());
                Assert.Equal("de", settings.Culture);
                // A second manager over the same settings starts in German, which shows the choice
                // is kept through settings.Culture.
                Assert.Equal("de", new LocalizationManager(scope, settings).SelectedCulture.Name);
                Assert.Equal("Kopie von P1", new LocalizedString("Calibration Editor/Copy of {N}", "P1").Value);
                // Dutch isn't among AvailableCultures, and selecting it is expected to return
                // false.
                Assert.False(manager.TrySetSelectedCulture(new CultureInfo("nl")));
            }
            finally
            {
                // Localize takes no manager, so the selected culture is shared state; restoring
                // English keeps other tests' expected texts valid.
                manager.TrySetSelectedCulture(english);
            }
        }

        // A key without a text shows itself, its placeholders filled in order.
        [Fact]
        public void UnknownKeyShowsItselfFilled()
        {
            // {N} takes the single argument, while {#1} and {#2} take arguments by position: 2 and
            // 3 give "Uploading 2 of 3".
            Assert.Equal("Pacu Setup", new LocalizedString("{N} Setup", "Pacu").Value);
            Assert.Equal("Uploading 2 of 3", "Uploading {#1} of {#2}".Localize(2, 3));
            // Unlike the two keys above, this key has a text, and the app name fills its
            // placeholder.
            Assert.Equal("The device was disconnected from FiberChek Mobile.", "ErrorCode.DeviceDisconnected".Localize(FCProAppInfo.AppName));
        }
    }
}
