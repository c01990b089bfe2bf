using System.Globalization;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>Describes the contents of the device storage</summary>
    public class ImageStoreInfo
    {
        /// <summary>How many files known to exist</summary>
        public int FileCount { get; private set; }

        /// <summary>How many groups known to exist</summary>
        public int GroupCount { get; private set; }

        /// <summary>Init</summary>
        /// <param name="files">How many files known to exist</param>
        /// <param name="groups">How many groups known to exist</param>
        public ImageStoreInfo(int files, int groups)
        {
            FileCount = files;
            GroupCount = groups;
        }

        /// <summary>For Debugging</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", FileCount, GroupCount);
        }
    }
}
