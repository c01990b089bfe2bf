/*
 * Shows inspection profiles in two lists and lets a user move, copy and reorder them. Copies, and
 * the checks for moving up or down, are handed out to event subscribers. Moves between the lists
 * run the base behaviour first and then raise an event with the item selected after the move.
 * Reordering rewrites each profile's SortIndex for the selected microscope type, so each type
 * keeps its own order.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Microscopes;


namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class ProfileChooser2 : LeftRightChooser<InspectionProfile>, IDisposable
    {
        /// <summary>
        /// Key used when sort indices are rewritten after a reorder; it starts as HandHeld.
        /// </summary>
        private MicroscopeType _microscopeType = MicroscopeType.HandHeld;
        private bool _disposed;
        #region Public properties

        public event EventHandler<QueryEventArgs<InspectionProfile>> OnCopyLeft;

        public event EventHandler<QueryEventArgs<InspectionProfile>> OnCopyRight;

        public event EventHandler<EventArgs<InspectionProfile>> OnMoveLeft;

        public event EventHandler<EventArgs<InspectionProfile>> OnMoveRight;

        public event EventHandler<QueryEventArgs<bool?>> QueryCanMoveUp;

        public event EventHandler<QueryEventArgs<bool?>> QueryCanMoveDown;
        #endregion

        /// <summary>
        /// Hands a reference-equality comparer to the base, so two distinct profile objects with
        /// equal contents count as different items.
        /// </summary>
        public ProfileChooser2()
            : base(null, null, ReferenceEqualityComparer<InspectionProfile>.Instance)
        {

        }

        public MicroscopeType SelectedMicroscopeType
        {
            get => _microscopeType;

            set
            {
                // Only a real change stores the value and raises the notification; setting the
                // same type again is silent.
                if (_microscopeType != value)
                {
                    _microscopeType = value;
                    NotifyPropertyChanged(nameof(SelectedMicroscopeType));
                }
            }
        }

        #region Overrides

        /// <summary>
        /// OnCopyLeft subscribers produce the copy by reading the source from the query and setting
        /// Value. With no subscriber the result is null, and with several subscribers the last
        /// Value written wins.
        /// </summary>
        protected override InspectionProfile DoCopyLeft(InspectionProfile source)
        {
            if (OnCopyLeft != null)
            {
                var target = new QueryEventArgs<InspectionProfile>(source);
                OnCopyLeft(this, target);
                return target.Value;
            }
            return null;
        }

        protected override InspectionProfile DoCopyRight(InspectionProfile source)
        {
            if (OnCopyRight != null)
            {
                var target = new QueryEventArgs<InspectionProfile>(source);
                OnCopyRight(this, target);
                return target.Value;
            }
            return null;
        }

        protected override void MoveLeftImpl()
        {
            // The event carries LeftSelectedItem as it stands after the base move has run, not
            // before it.
            base.MoveLeftImpl();

            if (OnMoveLeft != null)
            {
                OnMoveLeft(this, new EventArgs<InspectionProfile>(LeftSelectedItem));
            }
        }

        protected override void MoveRightImpl()
        {
            base.MoveRightImpl();

            if (OnMoveRight != null)
            {
                OnMoveRight(this, new EventArgs<InspectionProfile>(RightSelectedItem));
            }
        }

        protected override bool CanMoveDown()
        {
            if (QueryCanMoveDown != null)
            {
                var query = new QueryEventArgs<bool?>();
                QueryCanMoveDown(this, query);
                // If no handler sets Value, the base rule decides; a value set by a handler
                // overrides the base rule.
                if (query.Value.HasValue) return query.Value.Value;
            }

            return base.CanMoveDown();
        }

        protected override bool CanMoveUp()
        {
            if (QueryCanMoveUp != null)
            {
                var query = new QueryEventArgs<bool?>();
                QueryCanMoveUp(this, query);
                if (query.Value.HasValue) return query.Value.Value;
            }
            return base.CanMoveUp();
        }

        protected override void MoveUpImpl()
        {
            // After the base reorder, the list holding a selection is renumbered. The right list
            // wins when both lists have a selection, and nothing is renumbered when neither does.
            base.MoveUpImpl();
            // Fix sort indices
            if (RightSelectedItem != null)
            {
                ApplyRightSortIndices(SelectedMicroscopeType);
            }
            else if (LeftSelectedItem != null)
            {
                ApplyLeftSortIndices(SelectedMicroscopeType);
            }
        }

        protected override void MoveDownImpl()
        {
            base.MoveDownImpl();
            // Fix sort indices
            if (RightSelectedItem != null)
            {
                ApplyRightSortIndices(SelectedMicroscopeType);
            }
            else if (LeftSelectedItem != null)
            {
                ApplyLeftSortIndices(SelectedMicroscopeType);
            }
        }
        #endregion

        /// <summary>
        /// Sets each right-hand profile's SortIndex for the given type to its list position and
        /// leaves other microscope types untouched; for example, right items [A, B, C] get 0, 1 and
        /// 2.
        /// </summary>
        public void ApplyRightSortIndices(MicroscopeType mt)
        {
            for (int i = 0; i < _rightItems.Count; ++i)
            {
                _rightItems[i].Metadata.SortIndex[mt] = i;
            }
        }
         public void ApplyLeftSortIndices(MicroscopeType mt)
        {
            for (int i = 0; i < _leftItems.Count; ++i)
            {
                _leftItems[i].Metadata.SortIndex[mt] = i;
            }
        }
        #region IDisposable
        /// <summary>
        /// Repeat calls return at once; both lists are emptied, but the profiles in them are not
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;

            _disposed = true;
            _leftItems.Clear();
            _rightItems.Clear();
        }
        #endregion
    }
}
