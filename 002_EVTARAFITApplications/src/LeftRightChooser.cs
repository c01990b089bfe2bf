/*
 * Keeps two observable lists, a candidate list on the left and a chosen list on the right, and
 * moves items between them through six commands. Every setter of a selection, and every insert,
 * removal or shift, ends in UpdateCommands. UpdateCommands recomputes each command's CanExecute
 * base value from the current selections. The lists are reached from outside only through
 * read-only wrappers, so all edits pass through Insert, Remove and Shift. Those three set
 * CollectionsChanged, and ResetCollections clears it again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// Two lists (candidates on the left, chosen on the right) with a selection in each and the commands that
    /// move the selected item across, up or down, or copy it across (copying is supported where a subclass
    /// makes the copies).
    /// </summary>
    public class LeftRightChooser<T> : ILeftRightChooser<T>
    {
        /// <summary>
        /// Wrapped by LeftItems and RightItems in the constructor; only this class and subclasses
        /// edit the lists themselves.
        /// </summary>
        protected ObservableCollection<T> _leftItems = new ObservableCollection<T>();
        protected ObservableCollection<T> _rightItems = new ObservableCollection<T>();
        /// <summary>
        /// Used only by Insert, and only when EnableAutoSort is on.
        /// </summary>
        protected IComparer<T> _sortComparer = Comparer<T>.Default;
        /// <summary>
        /// Decides whether a selection setter sees a change and which entry Remove finds.
        /// </summary>
        protected IEqualityComparer<T> _equalityComparer = EqualityComparer<T>.Default;
        protected CATActionCommand _moveLeftCommand;
        protected CATActionCommand _moveRightCommand;
        protected CATActionCommand _moveUpCommand;
        protected CATActionCommand _moveDownCommand;
        protected CATActionCommand _copyLeftCommand;
        protected CATActionCommand _copyRightCommand;
        private T _leftSelectedItem;
        private T _rightSelectedItem;
        private bool _collectionsChanged;

        public LeftRightChooser(IEnumerable<T> leftItems, IEnumerable<T> rightItems, IEqualityComparer<T> equalityComparer)
            : this(leftItems, rightItems)
        {
            // Assigned after the chained constructor has already run ResetCollections, so that
            // first reset compares with the default comparer.
            _equalityComparer = equalityComparer;
        }

        public LeftRightChooser(IEnumerable<T> leftItems, IEnumerable<T> rightItems)
            : this(leftItems, rightItems, LoggingService.GetLogger("LeftRightChooser"))
        {
        }

        public LeftRightChooser(IEnumerable<T> leftItems, IEnumerable<T> rightItems, ILoggerFactory loggerFactory)
            : this(leftItems, rightItems, loggerFactory.CreateLogger("LeftRightChooser"))
        {
        }

        /// <summary>
        /// The commands must exist before ResetCollections, because the selection setters and
        /// UpdateCommands inside it touch every command.
        /// </summary>
        private LeftRightChooser(IEnumerable<T> leftItems, IEnumerable<T> rightItems, ILogger logger)
        {
            LeftItems = new ReadOnlyObservableCollection<T>(_leftItems);
            RightItems = new ReadOnlyObservableCollection<T>(_rightItems);
            _moveLeftCommand = new CATActionCommand(this, "MoveLeft", MoveLeftImpl, logger);
            _moveRightCommand = new CATActionCommand(this, "MoveRight", MoveRightImpl, logger);
            _moveUpCommand = new CATActionCommand(this, "MoveUp", MoveUpImpl, logger);
            _moveDownCommand = new CATActionCommand(this, "MoveDown", MoveDownImpl, logger);
            _copyLeftCommand = new CATActionCommand(this, "CopyLeft", () => CopyAcross(RightSelectedItem, DoCopyLeft, _leftItems), logger);
            _copyRightCommand = new CATActionCommand(this, "CopyRight", () => CopyAcross(LeftSelectedItem, DoCopyRight, _rightItems), logger);
            // The copy commands start unsupported; they stay so unless a subclass changes this.
            _copyLeftCommand.IsSupportedStrategy.BaseValue = false;
            _copyRightCommand.IsSupportedStrategy.BaseValue = false;
            ResetCollections(leftItems, rightItems);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ReadOnlyObservableCollection<T> LeftItems { get; private set; }

        public ReadOnlyObservableCollection<T> RightItems { get; private set; }

        public T LeftSelectedItem
        {
            get { return _leftSelectedItem; }
            set
            {
                // The early return keeps the two setters from clearing each other in a loop and
                // skips notifications when nothing changed.
                if (_equalityComparer.Equals(_leftSelectedItem, value))
                    return;
                _leftSelectedItem = value;
                // For a reference T, selecting an item clears the other side unless dual selection
                // is allowed; clearing to null does not.
                if (value != null && !AllowDualSelection)
                    RightSelectedItem = default(T);
                SelectionChanged("LeftSelectedItem");
            }
        }

        public T RightSelectedItem
        {
            get { return _rightSelectedItem; }
            set
            {
                if (_equalityComparer.Equals(_rightSelectedItem, value))
                    return;
                _rightSelectedItem = value;
                if (value != null && !AllowDualSelection)
                    LeftSelectedItem = default(T);
                SelectionChanged("RightSelectedItem");
            }
        }

        /// <summary>
        /// The selected item of the right list, else that of the left one
        /// </summary>
        public T SelectedItem
        {
            // When both sides hold a selection, which needs AllowDualSelection, the right one
            // wins, matching SelectedList.
            get { return _rightSelectedItem != null ? _rightSelectedItem : _leftSelectedItem; }
        }

        public ICATCommand MoveLeft { get { return _moveLeftCommand; } }
        public ICATCommand MoveRight { get { return _moveRightCommand; } }
        public ICATCommand MoveUp { get { return _moveUpCommand; } }
        public ICATCommand MoveDown { get { return _moveDownCommand; } }
        public ICATCommand CopyLeft { get { return _copyLeftCommand; } }
        public ICATCommand CopyRight { get { return _copyRightCommand; } }

        public bool AllowDualSelection { get; set; }

        /// <summary>
        /// Keeps an item moved or copied into a list in the order of _sortComparer
        /// </summary>
        public bool EnableAutoSort { get; set; }

        /// <summary>
        /// Whether an item was moved or copied since the lists were last reset
        /// </summary>
        public bool CollectionsChanged
        {
            get { return _collectionsChanged; }
            private set
            {
                if (_collectionsChanged != value)
                {
                    _collectionsChanged = value;
                    NotifyPropertyChanged("CollectionsChanged");
                }
            }
        }

        /// <summary>
        /// Clears both selections before refilling, so no selection can name an item missing from
        /// the new lists.
        /// </summary>
        public void ResetCollections(IEnumerable<T> leftItems, IEnumerable<T> rightItems)
        {
            LeftSelectedItem = default(T);
            RightSelectedItem = default(T);
            Fill(_leftItems, leftItems);
            Fill(_rightItems, rightItems);
            CollectionsChanged = false;
            UpdateCommands();
        }

        /// <summary>
        /// Selecting the new item also clears the left selection unless dual selection is allowed.
        /// </summary>
        public void AddRightItem(T item)
        {
            Insert(_rightItems, item);
            RightSelectedItem = item;
        }

        /// <summary>
        /// Does nothing when the item is not in the list.
        /// </summary>
        public void RemoveLeftItem(T item)
        {
            Remove(_leftItems, item);
        }

        public void RemoveRightItem(T item)
        {
            Remove(_rightItems, item);
        }

        /// <summary>
        /// The right selection is cleared before the insert, so the command update inside Insert
        /// does not look up an item no longer in the right list.
        /// </summary>
        protected virtual void MoveLeftImpl()
        {
            T item = RightSelectedItem;
            _rightItems.Remove(item);
            RightSelectedItem = default(T);
            Insert(_leftItems, item);
            LeftSelectedItem = item;
        }

        protected virtual void MoveRightImpl()
        {
            T item = LeftSelectedItem;
            _leftItems.Remove(item);
            LeftSelectedItem = default(T);
            Insert(_rightItems, item);
            RightSelectedItem = item;
        }

        protected virtual void MoveUpImpl()
        {
            Shift(-1);
        }

        protected virtual void MoveDownImpl()
        {
            Shift(1);
        }

        /// <summary>
        /// IndexOf returns -1 for a missing item, which also yields false here.
        /// </summary>
        protected virtual bool CanMoveUp()
        {
            var list = SelectedList();
            return list != null && list.IndexOf(SelectedItem) > 0;
        }

        /// <summary>
        /// With three items, index 1 gives 1 &lt; 2, true; index 2 gives 2 &lt; 2, false.
        /// </summary>
        protected virtual bool CanMoveDown()
        {
            var list = SelectedList();
            return list != null && list.IndexOf(SelectedItem) < list.Count - 1;
        }

        /// <summary>
        /// Makes the copy of a right item that CopyLeft puts into the left list; none by default
        /// </summary>
        protected virtual T DoCopyLeft(T source)
        {
            // For a reference T this returns null, and CopyAcross then inserts nothing.
            return default(T);
        }

        /// <summary>
        /// Makes the copy of a left item that CopyRight puts into the right list; none by default
        /// </summary>
        protected virtual T DoCopyRight(T source)
        {
            return default(T);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Leaves the source where it is; the copy goes into the target list and becomes that
        /// side's selection.
        /// </summary>
        private void CopyAcross(T source, Func<T, T> copy, ObservableCollection<T> target)
        {
            T item = copy(source);
            if (item == null)
                return;
            Insert(target, item);
            // Reference comparison tells which side the target is.
            if (target == _leftItems)
                LeftSelectedItem = item;
            else
                RightSelectedItem = item;
        }

        /// <summary>
        /// With auto-sort on, scans back from the end past items greater than the new one, so the
        /// item lands after equal ones. Example: inserting 4 into [1,3,5] starts at index 3, steps
        /// to 2 past 5, stops at 3, giving [1,3,4,5]. Without auto-sort the item is appended.
        /// </summary>
        private void Insert(ObservableCollection<T> list, T item)
        {
            int index = list.Count;
            if (EnableAutoSort)
            {
                while (index > 0 && _sortComparer.Compare(list[index - 1], item) > 0)
                    index--;
            }
            list.Insert(index, item);
            CollectionsChanged = true;
            UpdateCommands();
        }

        /// <summary>
        /// Locates the entry through _equalityComparer rather than the collection's own equality.
        /// </summary>
        private void Remove(ObservableCollection<T> list, T item)
        {
            int index = list.ToList().FindIndex(i => _equalityComparer.Equals(i, item));
            if (index < 0)
                return;
            // Both selections are cleared before the removal when the removed item is the current
            // SelectedItem.
            if (_equalityComparer.Equals(SelectedItem, item))
            {
                LeftSelectedItem = default(T);
                RightSelectedItem = default(T);
            }
            list.RemoveAt(index);
            CollectionsChanged = true;
            UpdateCommands();
        }

        /// <summary>
        /// Expects a selection and an in-range target, which CanMoveUp and CanMoveDown check before
        /// enabling the commands. Otherwise the list is null or Move gets an index out of range.
        /// </summary>
        private void Shift(int offset)
        {
            var list = SelectedList();
            int index = list.IndexOf(SelectedItem);
            list.Move(index, index + offset);
            CollectionsChanged = true;
            UpdateCommands();
        }

        /// <summary>
        /// Checks the right side first, the same order SelectedItem uses.
        /// </summary>
        private ObservableCollection<T> SelectedList()
        {
            if (_rightSelectedItem != null)
                return _rightItems;
            return _leftSelectedItem != null ? _leftItems : null;
        }

        private static void Fill(ObservableCollection<T> list, IEnumerable<T> items)
        {
            list.Clear();
            // A null sequence fills the list with nothing.
            foreach (T item in items ?? Enumerable.Empty<T>())
                list.Add(item);
        }

        private void SelectionChanged(string propertyName)
        {
            // Commands are updated before listeners hear of the change. SelectedItem is announced
            // too, since it derives from both selections.
            UpdateCommands();
            NotifyPropertyChanged(propertyName);
            NotifyPropertyChanged("SelectedItem");
        }

        private void UpdateCommands()
        {
            _moveLeftCommand.CanExecuteStrategy.BaseValue = _rightSelectedItem != null;
            _moveRightCommand.CanExecuteStrategy.BaseValue = _leftSelectedItem != null;
            // The copy commands are enabled by a selection alone; IsSupported decides separately
            // whether they are offered at all.
            _copyLeftCommand.CanExecuteStrategy.BaseValue = _rightSelectedItem != null;
            _copyRightCommand.CanExecuteStrategy.BaseValue = _leftSelectedItem != null;
            _moveUpCommand.CanExecuteStrategy.BaseValue = CanMoveUp();
            _moveDownCommand.CanExecuteStrategy.BaseValue = CanMoveDown();
        }
    }
}
