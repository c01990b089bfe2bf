/*
 * Carries one logged OPM record to event listeners, together with the user's notes and,
 * optionally, its formatted reading.
 */
namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class ReadingsLoggedEventArgs
    {
        public ReadingsLoggedEventArgs(EVTARA.FIT.USBPowerMeter.OPMRecord readingValues, FormattedReadingValue formattedReadings, string notes)
        {
            ReadingValues = readingValues;
            FormattedReadingValues = formattedReadings;
            Notes = notes;
        }

        /// <summary>
        /// Leaves FormattedReadingValues null; its public setter lets it be filled in later.
        /// </summary>
        public ReadingsLoggedEventArgs(EVTARA.FIT.USBPowerMeter.OPMRecord readingValues, string notes)
        {
            ReadingValues = readingValues;
            Notes = notes;
        }

        public EVTARA.FIT.USBPowerMeter.OPMRecord ReadingValues { get; private set; }

        public FormattedReadingValue FormattedReadingValues { get; set; }

        public string Notes { get; private set; }
    }
}
