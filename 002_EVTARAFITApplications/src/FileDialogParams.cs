/*
 * Plain settings holder for a file dialog: filter string, selected filter index, starting
 * directory and file name.
 */
namespace EVTARA.FIT.Applications
{
    public class FileDialogParams
    {
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public string InitialDirectory { get; set; }
        public string InitialFileName { get; set; }
    }
}
