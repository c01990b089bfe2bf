using System.Collections.Generic;
using System.Globalization;

namespace EVTARA.FIT.FiberChek
{
    /// <summary>
    /// The languages the user interface can show, and the one it shows.
    /// </summary>
    public interface ILocalizationManager
    {
        IList<CultureInfo> AvailableCultures { get; }

        CultureInfo SelectedCulture { get; }

        /// <summary>
        /// The available culture nearest to the system's.
        /// </summary>
        CultureInfo EffectiveSystemCulture { get; }

        bool UseSystemCulture { get; set; }

        /// <summary>
        /// Shows the user interface in the culture; false when it is not available.
        /// </summary>
        bool TrySetSelectedCulture(CultureInfo culture);
    }
}
