using EVTARA.FIT.Applications.Commanding;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EVTARA.FIT.Applications
{
    public interface ILeftRightChooser<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// The collection of items in the left hand list
        /// </summary>
        ReadOnlyObservableCollection<T> LeftItems { get; }

        /// <summary>
        /// The collection of items in the right hand list
        /// </summary>
        ReadOnlyObservableCollection<T> RightItems { get; }

        /// <summary>
        /// The currently selected item from the left list, if any
        /// </summary>
        T LeftSelectedItem { get; set; }

        /// <summary>
        /// The currently selected item from the right list, if any
        /// </summary>
        T RightSelectedItem { get; set; }


        /// <summary>
        /// The coommand to execute when the user hits the Move Left button.
        /// </summary>
        ICATCommand MoveLeft { get; }

        /// <summary>
        /// The coommand to execute when the user hits the Move Right button.
        /// </summary>
        ICATCommand MoveRight { get; }

        /// <summary>
        /// The coommand to execute when the user hits the Move Up button.
        /// </summary>
        ICATCommand MoveUp { get; }

        /// <summary>
        /// The command to execute when the user hits the Move Down button.
        /// </summary>
        ICATCommand MoveDown { get; }

        bool AllowDualSelection { get; set; }
        bool EnableAutoSort { get; set; }
        ICATCommand CopyLeft { get; }
        ICATCommand CopyRight { get; }
        bool CollectionsChanged { get; }
        T SelectedItem { get; }
    }
}
