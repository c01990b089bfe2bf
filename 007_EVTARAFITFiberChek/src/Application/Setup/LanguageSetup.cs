using System.Globalization;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// The language page of the software setup: the chosen language is applied through the localization manager.
    /// </summary>
    public class LanguageSetup : LanguageSetupBase
    {
        private ILocalizationManager _localizationMgr;

        public LanguageSetup(IEventScope eventScope, ILoggerFactory loggerFactory, IFCProUISettings uiSettings,
            IRuntimePropertyScope runtimeProperties, ILocalizationManager localizationMgr)
            : base(eventScope, loggerFactory, uiSettings, runtimeProperties)
        {
            _localizationMgr = localizationMgr;
        }

        protected override void DoSetLanguage(string langID)
        {
            _localizationMgr.TrySetSelectedCulture(new CultureInfo(langID));
        }
    }
}
