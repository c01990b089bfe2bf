/*
 * Each page keeps its children in a private list that it shows read-only, records which child is
 * selected, loads its subtree once, and runs the Close command over its subtree. Selection,
 * loading and closed state are announced through PropertyChanged so that bound views can follow
 * them. The final close pass ends in Dispose on each page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications.Setup
{
    /// <summary>
    /// A page of a setup window with its child pages. Closing it closes the whole tree: every page is asked
    /// (PreviewClosed), then, when committing, each page commits its changes (children before their parent),
    /// then every page is closed (FinalClosed). Each page also raises the window's events named at construction.
    /// </summary>
    public abstract class SetupGroup : ISetupGroup, IDisposable
    {
        protected LocalizedString _name;
        protected IEventScope _eventScope;
        protected ILogger Logger;
        protected ObservableProperty<bool> _isPasswordProtected;

        /// <summary>
        /// These names are looked up in the event scope on every close, so the window-level events
        /// found there are raised alongside this page's own PreviewClosed and FinalClosed.
        /// </summary>
        private string _previewClosedEventName;
        private string _closedEventName;
        private ISetupGroup _parent;
        private ISetupGroup _selectedChild;
        private List<ISetupGroup> _children = new List<ISetupGroup>();
        private Event<SetupCloseEventArgs> _previewClosed;
        private Event<SetupCloseEventArgs> _finalClosed;
        private bool _isLoading;
        private bool _isLoaded;
        private bool _isClosed;
        private bool _disposed;

        protected SetupGroup(LocalizedString name, IEventScope eventScope, ILoggerFactory loggerFactory,
                             string previewClosedEventName, string closedEventName)
        {
            _name = name;
            _eventScope = eventScope;
            _previewClosedEventName = previewClosedEventName;
            _closedEventName = closedEventName;
            // The logger is named after the runtime type, so each derived page logs under its own
            // name.
            Logger = loggerFactory != null ? loggerFactory.CreateLogger(GetType()) : new NullLogger();
            _isPasswordProtected = new ObservableProperty<bool>(this, "IsPasswordProtected", NotifyPropertyChanged, EqualityComparer<bool>.Default, Logger);
            _previewClosed = new Event<SetupCloseEventArgs>(Logger, "PreviewClosed");
            _finalClosed = new Event<SetupCloseEventArgs>(Logger, "FinalClosed");
            // Children wraps _children rather than copying it, so AddChild and DoDispose show
            // through it.
            Children = _children.AsReadOnly();
            SetSelectedChild = new CATActionCommand<ISetupGroup>(this, "SetSelectedChild", SetSelectedChildImpl, Logger);
            Close = new CATActionCommand<bool>(this, "Close", CloseImpl, Logger);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public LocalizedString Name
        {
            get { return _name; }
        }

        public ISetupGroup Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// This only records the parent; AddChild calls it after putting the child in its own list.
        /// </summary>
        public void AttachParent(ISetupGroup parent)
        {
            _parent = parent;
            NotifyPropertyChanged("Parent");
        }

        public ReadOnlyCollection<ISetupGroup> Children { get; private set; }

        public void AddChild(ISetupGroup child)
        {
            _children.Add(child);
            child.AttachParent(this);
        }

        #region Selection

        public bool IsSelected
        {
            // A root page, which has no parent, is never selected.
            get { return _parent != null && _parent.SelectedChild == this; }
        }

        public ISetupGroup SelectedChild
        {
            get { return _selectedChild; }
        }

        public ICATCommand<ISetupGroup> SetSelectedChild { get; private set; }

        private void SetSelectedChildImpl(ISetupGroup child)
        {
            if (child == _selectedChild)
            {
                return;
            }
            // The previous child is kept before it is replaced because IsSelected is computed from
            // the parent's SelectedChild; once that changes, both the old and the new child
            // re-raise IsSelected, and children that aren't SetupGroup get no notice.
            var previous = _selectedChild as SetupGroup;
            _selectedChild = child;
            NotifyPropertyChanged("SelectedChild");
            if (previous != null)
            {
                previous.OnIsSelectedChanged();
            }
            if (child is SetupGroup)
            {
                ((SetupGroup)child).OnIsSelectedChanged();
            }
        }

        protected virtual void OnIsSelectedChanged()
        {
            NotifyPropertyChanged("IsSelected");
        }

        #endregion

        #region Loading

        public bool IsLoading
        {
            get { return _isLoading; }
            protected set
            {
                _isLoading = value;
                NotifyPropertyChanged("IsLoading");
            }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            protected set
            {
                _isLoaded = value;
                NotifyPropertyChanged("IsLoaded");
            }
        }

        public virtual void Load()
        {
            // Load runs once: the children load while IsLoading is true, and later calls find
            // IsLoaded set and do nothing. An exception from a child leaves IsLoading true and
            // IsLoaded false.
            if (!IsLoaded)
            {
                IsLoading = true;
                _children.ForEach(c => c.Load());
                IsLoading = false;
                IsLoaded = true;
            }
        }

        #endregion

        #region Closing

        public bool IsClosed
        {
            get { return _isClosed; }
        }

        public ICATCommand<bool> Close { get; private set; }

        public IEvent<SetupCloseEventArgs> PreviewClosed
        {
            get { return _previewClosed; }
        }

        public IEvent<SetupCloseEventArgs> FinalClosed
        {
            get { return _finalClosed; }
        }

        protected virtual void CloseImpl(bool commitChanges)
        {
            // A closed page ignores Close, and a refusal in the preview pass stops the close
            // before anything is committed or closed.
            if (IsClosed || !DoPreviewClose(commitChanges))
            {
                return;
            }
            if (commitChanges)
            {
                // CommitTree walks depth-first, so for a page A with child B, which has child C,
                // the order is C, B, A.
                CommitTree(this);
            }
            DoFinalClose(commitChanges);
        }

        private static void CommitTree(ISetupGroup group)
        {
            foreach (ISetupGroup child in group.Children)
            {
                CommitTree(child);
            }
            group.CommitChanges();
        }

        /// <summary>
        /// Asks this page and its children whether they may close: a page whose inputs don't validate, or a handler
        /// that marks the PreviewClosed event handled, holds the close.
        /// </summary>
        public virtual bool DoPreviewClose(bool commitChanges)
        {
            // Children are asked first, and the first refusal returns false at once, so later
            // children and this page's own validation and PreviewClosed are skipped.
            foreach (ISetupGroup child in _children)
            {
                if (!child.DoPreviewClose(commitChanges))
                {
                    return false;
                }
            }
            IValidateInputs validated = this as IValidateInputs;
            // Validation runs only when changes are committed; closing to discard changes skips
            // it.
            if (commitChanges && validated != null && !validated.ValidateInputs())
            {
                return false;
            }
            // RaiseClose gives true when a handler marked the event handled, which here means that
            // the close is held.
            return !RaiseClose(_previewClosed, _previewClosedEventName, commitChanges);
        }

        public abstract void CommitChanges();

        public virtual void DoFinalClose(bool changesCommitted)
        {
            // Children finish closing before their parent, so a parent's FinalClosed is raised
            // after those of its whole subtree.
            foreach (ISetupGroup child in _children)
            {
                child.DoFinalClose(changesCommitted);
            }
            _isClosed = true;
            NotifyPropertyChanged("IsClosed");
            RaiseClose(_finalClosed, _closedEventName, changesCommitted);
            // Dispose clears the child list and the selection, so after FinalClosed the page no
            // longer reaches its children.
            Dispose();
        }

        private bool RaiseClose(Event<SetupCloseEventArgs> closeEvent, string windowEventName, bool commitChanges)
        {
            var args = new SetupCloseEventArgs(this, commitChanges);
            // The page's own event is raised first and the window's event always after it, with
            // the same args, so either one marking Handled makes the result true.
            bool handled = closeEvent.RaiseEvent(this, args).Handled;
            return _eventScope.GetRaisableEvent<SetupCloseEventArgs>(windowEventName).RaiseEvent(this, args).Handled || handled;
        }

        #endregion

        #region Password Protection

        public bool IsPasswordProtected
        {
            get { return _isPasswordProtected.Value; }
        }

        /// <summary>
        /// A page that isn't protected needs no password; a protected one verifies it in its override.
        /// </summary>
        public virtual bool DoPasswordVerify()
        {
            return !IsPasswordProtected;
        }

        #endregion

        public void Dispose()
        {
            // The flag lets DoDispose run only once, however often Dispose is called.
            if (!_disposed)
            {
                _disposed = true;
                DoDispose();
            }
        }

        /// <summary>
        /// Releases what the page holds once it is closed; the base lets go of its child pages.
        /// </summary>
        protected virtual void DoDispose()
        {
            _selectedChild = null;
            _children.Clear();
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
