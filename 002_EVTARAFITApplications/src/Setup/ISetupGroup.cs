using System.ComponentModel;
using System.Collections.ObjectModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;

namespace EVTARA.FIT.Applications.Setup
{
    /// <summary>
    /// Interface for a SetupGroup
    /// </summary>
    public interface ISetupGroup : INotifyPropertyChanged, ILoadable
    {

        /// <summary>
        /// Gets the name of the setup group
        /// </summary>
        LocalizedString Name { get; }

        /// <summary>
        /// Gets the parent of this setup group
        /// </summary>
        ISetupGroup Parent { get; }

        /// <summary>
        /// Attaches this setup group to a new parent
        /// </summary>
        void AttachParent(ISetupGroup parent);

        /// <summary>
        /// Gets a value indicating if this setup group is selected
        /// </summary>
        bool IsSelected { get; }

        /// <summary>
        /// Gets the selected child of this setup group, null if none
        /// </summary>
        ISetupGroup SelectedChild { get; }

        /// <summary>
        /// Allows the user to select a new child setup group
        /// </summary>
        ICATCommand<ISetupGroup> SetSelectedChild { get; }

        /// <summary>
        /// Gets the collection of child setup groups
        /// </summary>
        ReadOnlyCollection<ISetupGroup> Children { get; }


        /// <summary>
        /// Adds a new child to this setup group
        /// </summary>
        void AddChild(ISetupGroup child);

        /// <summary>
        /// Gets a value indicating if this setup group is closed
        /// </summary>
        bool IsClosed { get; }

        /// <summary>
        /// Allows the user to close this setup group
        /// </summary>
        ICATCommand<bool> Close { get; }

        /// <summary>
        /// Closes the setup group
        /// </summary>
        /// <param name="commitChanges">True to commit changes, false to discard</param>
        bool DoPreviewClose(bool commitChanges);

        /// <summary>
        /// Gets the event that notifies that a setup group is closed (but still pending)
        /// </summary>
        IEvent<SetupCloseEventArgs> PreviewClosed { get; }

        /// <summary>
        /// Commits the final changes for this setup group
        /// </summary>
        void CommitChanges();

        /// <summary>
        /// Finishes closing this setup group
        /// </summary>
        /// <param name="changesCommitted">True if changes have been committed</param>
        void DoFinalClose(bool changesCommitted);

        /// <summary>
        /// Gets the event that notifies that a setup group is finally closed
        /// </summary>
        IEvent<SetupCloseEventArgs> FinalClosed { get; }

        /// <summary>
        /// Gets a value indicating if password verification is required to show this setup group
        /// </summary>
        bool IsPasswordProtected { get; }

        /// <summary>
        /// Asks for verification of password before opening this setup group
        /// </summary>
        bool DoPasswordVerify();
    }
}
