using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;

namespace EVTARA.FIT.FiberChek
{
    /// <summary>
    /// Switches the texts (<see cref="TranslationTables"/>) and the UI culture to the selected language, the system's at start,
    /// and raises EventIDs.Application.LanguageChanged when it changes.
    /// </summary>
    public class LocalizationManager : ILocalizationManager
    {
        private readonly IEventScope _eventScope;

        public LocalizationManager(IEventScope eventScope)
        {
            _eventScope = eventScope;
            AvailableCultures = TranslationTables.SupportedLanguages.OrderBy(l => l).Select(l => new CultureInfo(l)).ToList();
            var systemLanguage = TranslationTables.GetBestMatch(CultureInfo.InstalledUICulture.Name);
            EffectiveSystemCulture = AvailableCultures.First(c => c.Name == systemLanguage);
            UseSystemCulture = true;
            Apply(EffectiveSystemCulture);
        }

        public IList<CultureInfo> AvailableCultures { get; private set; }

        public CultureInfo SelectedCulture { get; private set; }

        public CultureInfo EffectiveSystemCulture { get; private set; }

        public bool UseSystemCulture { get; set; }

        public bool TrySetSelectedCulture(CultureInfo culture)
        {
            if (!AvailableCultures.Contains(culture))
                return false;

            if (!culture.Equals(SelectedCulture))
            {
                Apply(culture);
                _eventScope.Root.GetRaisableEvent<CultureInfo>(EventIDs.Application.LanguageChanged).RaiseEvent(culture);
            }
            return true;
        }

        /// <summary>
        /// The culture's name in its own language, e.g. "Deutsch".
        /// </summary>
        public static string GetNativeName(string cultureName)
        {
            var culture = new CultureInfo(cultureName);
            return culture.TextInfo.ToTitleCase(culture.NativeName);
        }

        private void Apply(CultureInfo culture)
        {
            SelectedCulture = culture;
            TranslationTables.ActualLanguage = culture.Name;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
