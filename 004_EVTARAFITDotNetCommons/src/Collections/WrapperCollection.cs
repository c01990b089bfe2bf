/*
 * Keeps a source list of items and a target list of IWrapper objects in step in both directions,
 * at matching positions. Adds, removes, moves, replaces and resets on either list are mirrored
 * onto the other, and an ItemChanged event from a wrapper writes that wrapper's Item back into the
 * source. A single _collectionChanging flag is set during each mirrored update, so the
 * notifications that update raises are ignored instead of bouncing back. Each wrapper placed in
 * the target is subscribed through Attach, and wrappers dropped from the target are unsubscribed
 * through Detatch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// To be used as a ItemsSource for a UI control such as a ListBox. Provides 2-way synchronization of itself and
    /// a source observable collection. Each item in the source is wrapped in an IWrapper. Changes in the wrapper results 
    /// in changing the source item.
    /// </summary>
    /// <remarks>
    /// This class is a WPF hack. Normally, you would bind the UI control directly to an ObservableCollection, instead of 
    /// this class and you would bind the control to a list of wrapper objects that present the data in desired manner. 
    /// However, control like the DataGrid does not have editable collections: Editing a cell result in the UI calling Set for 
    /// the row object. As such, the WrapperCollection collects both the wrappers for the UI, and makes sure the wrappers can be 
    /// mapped to the source collection.
    /// </remarks>
    public class WrapperCollection<T>
    {
        private ObservableCollection<T> _source;
        private ObservableCollection<IWrapper<T>> _target;
        private Func<T, IWrapper<T>> _createWrapperFunc;
        /// <summary>
        /// True while one list is being changed to match the other. Without it, every mirrored edit
        /// would raise a notification on the other list and be copied back again.
        /// </summary>
        private bool _collectionChanging;
        /// <summary>
        /// Holds the wrappers whose ItemChanged is currently subscribed, so Attach and Detatch
        /// change the subscription only when this set's Add or Remove returns true.
        /// </summary>
        private WeakReferenceSet<IWrapper<T>> _attachedWrappers;

        public WrapperCollection(Func<T, IWrapper<T>> createWrapperFunc)
            : this(null, createWrapperFunc)
        {
        }

        public WrapperCollection(ObservableCollection<T> source, Func<T, IWrapper<T>> createWrapperFunc)
        {
            if (createWrapperFunc == null) throw new ArgumentNullException("createWrapperFunc");
                     
            _createWrapperFunc = createWrapperFunc; 
            _target = new ObservableCollection<IWrapper<T>>();
            _attachedWrappers = new WeakReferenceSet<IWrapper<T>>();
            SetSource(source);
            // The initial fill in SetSource runs before this subscription and under
            // _collectionChanging, so it is not copied back into the source.
            _target.CollectionChanged += target_CollectionChanged;
        }

        public ObservableCollection<T> Source
        {
            set { SetSource(value); }
            get { return _source; }
        }

        public ObservableCollection<IWrapper<T>> Target
        {
            get { return _target; }
        }

        public Func<T, IWrapper<T>> CreateWrapperFunc
        {
            get { return _createWrapperFunc; }
        }

        private void SetSource(ObservableCollection<T> source)
        {
            // Clearing and refilling _target below would otherwise reach target_CollectionChanged
            // (once subscribed) and be written into the old or new source.
            _collectionChanging = true;

            if (_source != null)
            {
                _source.CollectionChanged -= source_CollectionChanged;               
                _target.Clear();
            }
                                 
            _source = source;
        
            if (_source != null)
            {
                foreach (var item in _source)
                {
                    // The target is rebuilt with one new wrapper per source item, in source order,
                    // which gives the index alignment the handlers rely on.
                    var wrapper = _createWrapperFunc(item);
                    Attach(wrapper);
                    _target.Add(wrapper);
                }
                _source.CollectionChanged += source_CollectionChanged;
                
            }
            _collectionChanging = false;
        }

        private void Attach(IWrapper<T> wrapper)
        {
            // Subscribing only on a successful Add keeps a wrapper from receiving
            // wrapper_ItemChanged twice when Attach is called again for it.
            if (_attachedWrappers.Add(wrapper))
            {
                wrapper.ItemChanged += wrapper_ItemChanged;
            }
        }

        private void Detatch(IWrapper<T> wrapper)
        {
            if (_attachedWrappers.Remove(wrapper))
            {                
                wrapper.ItemChanged -= wrapper_ItemChanged;
            }
        }

        private void wrapper_ItemChanged(object sender, EventArgs e)
        {
            if(_collectionChanging)
                return; //ignore, this must be internal change

            _collectionChanging = true;

            try
            {
                var wrapper = (IWrapper<T>)sender;
                // The wrapper's position in _target is used as the position in _source, because
                // the two lists are kept aligned. A result of -1 means the wrapper is no longer in
                // the target, and nothing is written.
                var idx = _target.IndexOf(wrapper);
                if (idx >= 0)
                {
                    // The source's Replace notification for this write arrives while the flag is
                    // set and is ignored.
                    _source[idx] = wrapper.Item;
                }
            }
            finally
            {
                _collectionChanging = false;
            }
        }

        private void source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            if (_collectionChanging)
                return; //ignore, this must be internal change

            _collectionChanging = true;

            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewItems != null)
                        {
                            var dest = e.NewStartingIndex;
                            foreach (T e1 in e.NewItems)
                            {
                                // A source Replace reuses the existing wrappers and only assigns
                                // their Item, so the target items keep their identity.
                                _target[dest++].Item = e1;
                            }
                            return;                            
                        }
                        break;
                    case NotifyCollectionChangedAction.Move:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Add:
                        // Moves are handled as a remove and then an insert. For example, moving a
                        // from 0 to 2 in [a,b,c] removes the wrapper at 0, leaving [B,C], then
                        // inserts a new wrapper for a at 2, giving [B,C,A'].
                        if (e.OldItems != null)
                        {
                            var dest = e.OldStartingIndex;
                            foreach (T e1 in e.OldItems)
                            {
                                Detatch(_target[dest]);
                                _target.RemoveAt(dest++);
                            }
                        }
                        if (e.NewItems != null)
                        {
                            var dest = e.NewStartingIndex;
                            foreach (T e1 in e.NewItems)
                            {
                                var wrapper = _createWrapperFunc(e1);
                                Attach(wrapper);
                                _target.Insert(dest++, wrapper);
                            }
                        }
                        return;
                    case NotifyCollectionChangedAction.Reset:
                        // On a source Reset every old wrapper is unsubscribed, and the target is
                        // rebuilt from the source's current contents.
                        foreach (var oldWrapper in _target)
                        {
                            Detatch(oldWrapper);
                        }
                        _target.Clear();
                        foreach (var item in _source)
                        {
                            var wrapper = _createWrapperFunc(item);
                            Attach(wrapper);
                            _target.Add(wrapper);
                        }
                        return;
                }
            }
            finally
            {
                _collectionChanging = false;
            }
        }

        private void target_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Target edits made while no source is set are kept only in the target.
            if (_collectionChanging || _source == null)
                return; //ignore, this must be internal changee

            _collectionChanging = true;

            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Replace:
                        // A replaced wrapper in the target is unsubscribed, and the incoming
                        // wrapper's Item is written to the same source index.
                        if (e.OldItems != null)
                        {
                            foreach (IWrapper<T> item in e.OldItems)
                            {
                                Detatch(item);
                            }
                        }
                        if (e.NewItems != null)
                        {
                            var dest = e.NewStartingIndex;
                            foreach (IWrapper<T> item in e.NewItems)
                            {
                                Attach(item);
                                _source[dest++] = item.Item;
                            }                            
                            return;
                        }
                        break;
                    case NotifyCollectionChangedAction.Move:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Add:
                        if (e.OldItems != null)
                        {
                            var dest = e.OldStartingIndex;
                            foreach (IWrapper<T> item in e.OldItems)
                            {
                                Detatch(item);
                                _source.RemoveAt(dest++);
                            }                            
                        }
                        if (e.NewItems != null)
                        {
                            var dest = e.NewStartingIndex;
                            // Each wrapper added to the target is subscribed and its Item is
                            // inserted into the source at the matching index.
                            foreach (IWrapper<T> item in e.NewItems)
                            {
                                Attach(item);                            
                                _source.Insert(dest++, item.Item);
                            }
                        }                
                        return;                    
                    case NotifyCollectionChangedAction.Reset:
                        // A target Reset rebuilds the source from the wrappers now in the target.
                        // Calling Attach again on wrappers that are already tracked does not
                        // subscribe them twice.
                        _source.Clear();
                        foreach (var item in _target)
                        {
                            Attach(item);
                            _source.Add(item.Item);
                        }
                        return;
                }
            }
            finally
            {
                _collectionChanging = false;
            }
        }        
        
        
    }
}
