using System.Collections.Generic;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    /// <summary>
    /// Interface for speech service.
    /// </summary>
    public interface ISpeechService :
        ISelector<string>
    {
        /// <summary>
        /// Gets a collection of strings representing all available voice names.
        /// </summary>
        IEnumerable<string> AvailableVoices { get; }

        /// <summary>
        /// Gets the currently selected voice.
        /// </summary>
        string SelectedVoice { get; }

        /// <summary>
        /// Sets the voice by its name.
        /// </summary>
        ICATCommand<string> SetSelectedVoice { get; }

        /// <summary>
        /// Speaks a given text string.
        /// </summary>
        ICATCommand<string> SpeakText { get; }
    }
}
