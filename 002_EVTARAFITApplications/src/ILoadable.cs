using System.ComponentModel;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// Defines an interface for an item that can be loaded.
    /// </summary>
    public interface ILoadable :  INotifyPropertyChanged
    {
        /// <summary>
        /// A flag to indicate a load operation is in progress.
        /// </summary>
        bool IsLoading
        {
            get;
        }

        /// <summary>
        /// A flag to indicate the load operation has completed
        /// successfully.
        /// </summary>
        bool IsLoaded
        {
            get;
        }

        /// <summary>
        /// Loads children asynchronously (perhaps by issuing
        /// clear and load commands).
        /// </summary>
        void Load();
    }
}
