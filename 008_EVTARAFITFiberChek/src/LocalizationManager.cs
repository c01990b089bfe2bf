/*
 * Keeps the application's language and the stored Culture setting in step. The constructor lists
 * the supported languages as cultures sorted by name and picks the one that best matches the
 * installed UI culture. It then applies either that culture or the saved one.
 * TrySetSelectedCulture changes the language later and announces the change through the root event
 * scope. An empty setting means follow the system, and it stays empty while the user picks
 * languages in that mode.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.NEW.Settings;

namespace EVTARA.FIT.FiberChek
{
    /// <summary>
    /// Switches the texts (<see cref="TranslationTables"/>) and the UI culture to the selected language, kept in the UI
    /// settings' Culture (empty: the system's language), and raises EventIDs.Application.LanguageChanged when it changes.
    /// </summary>
    public class LocalizationManager : ILocalizationManager
    {
        private readonly IEventScope _eventScope;
        private readonly IFCProUISettings _uiSettings;

        public LocalizationManager(IEventScope eventScope, IFCProUISettings uiSettings)
        {
            _eventScope = eventScope;
            _uiSettings = uiSettings;
            AvailableCultures = TranslationTables.SupportedLanguages.OrderBy(l => l).Select(l => new CultureInfo(l)).ToList();
            var systemLanguage = TranslationTables.GetBestMatch(CultureInfo.InstalledUICulture.Name);
            // First needs a supported culture whose name equals the best match and throws when
            // there is none.
            EffectiveSystemCulture = AvailableCultures.First(c => c.Name == systemLanguage);
            var savedCulture = AvailableCultures.FirstOrDefault(c => c.Name == _uiSettings.Culture);
            // The saved name is used only when it is set and still among the supported cultures.
            // Applying here neither writes the setting nor raises LanguageChanged.
            Apply(UseSystemCulture || savedCulture == null ? EffectiveSystemCulture : savedCulture);
        }

        public IList<CultureInfo> AvailableCultures { get; private set; }

        public CultureInfo SelectedCulture { get; private set; }

        public CultureInfo EffectiveSystemCulture { get; private set; }

        public bool UseSystemCulture
        {
            get { return string.IsNullOrEmpty(_uiSettings.Culture); }
            // Setting true clears the saved name without changing SelectedCulture. Setting false
            // stores the current SelectedCulture's name, so the next construction applies that
            // language instead of the system's.
            set { _uiSettings.Culture = value ? string.Empty : SelectedCulture.Name; }
        }

        public bool TrySetSelectedCulture(CultureInfo culture)
        {
            // Contains uses CultureInfo equality, so a culture outside the supported list returns
            // false and nothing changes.
            if (!AvailableCultures.Contains(culture))
                return false;

            // Selecting the current culture again returns true but raises no event.
            if (!culture.Equals(SelectedCulture))
            {
                Apply(culture);
                // In system mode the setting stays empty, so the next construction still follows
                // the system language.
                if (!UseSystemCulture)
                    _uiSettings.Culture = culture.Name;
                _eventScope.Root.GetRaisableEvent<CultureInfo>(EventIDs.Application.LanguageChanged).RaiseEvent(culture);
            }
            return true;
        }

        /// <summary>
        /// The culture's name in its own language, e.g. "Deutsch".
        /// </summary>
        public static string GetNativeName(string cultureName)
        {
            // The CultureInfo constructor throws for a name the platform does not know.
            var culture = new CultureInfo(cultureName);
            return culture.TextInfo.ToTitleCase(culture.NativeName);
        }

        private void Apply(CultureInfo culture)
        {
            SelectedCulture = culture;
            TranslationTables.ActualLanguage = culture.Name;
            // Only the UI culture changes; CurrentCulture, which drives number and date
            // formatting, is left as it was. DefaultThreadCurrentUICulture covers threads created
            // later, and the next line covers the calling thread.
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
