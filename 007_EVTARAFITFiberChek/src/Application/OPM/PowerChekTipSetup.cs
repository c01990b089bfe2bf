/*
 * Edits the stored tips of a PowerChek device and writes them back when the setup is committed.
 * Only the right-hand side of a LeftRightChooser is used. It starts from wrappers of the device's
 * stored tips; if the device has not loaded them yet, the setup starts the load and rebuilds the
 * chooser when TipsInitialized turns true. At that point the selected tip is restored from the
 * device index and a snapshot of names and offsets is kept. ValidateInputs gates the list by count
 * and names, CommitChanges pushes the whole list and the selection to the device, and TrackChanges
 * compares against the snapshot to report an analytics event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class PowerChekTipSetup : SetupGroup, IValidateInputs
    {
        IPowerChekDevice _device;
        IMessageBoxService _msgBoxSvc;
        INotificationService _noteSvc;
        LeftRightChooser<PowerChekTip> _chooser;
        CATActionCommand _addTipCmd;
        CATActionCommand<PowerChekTip> _deleteTipCmd;
        /// <summary>
        /// Snapshot of each tip's name and offset, taken once the tips are available. It stays null
        /// until then, in which case TrackChanges reports nothing.
        /// </summary>
        List<PowerChekTip> _originalTips;

        public PowerChekTipSetup(IPowerChekDevice device, IEventScope eventScope, IMessageBoxService msgBoxSvc, ILoggerFactory loggerFactory, INotificationService noteSvc)
            : base("Tips", eventScope, loggerFactory,
                    MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed),
                    MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
        {
            _noteSvc = noteSvc;
            _device = device;
            // Detached again in DoFinalClose.
            _device.PropertyChanged += device_PropertyChanged;

            // The left side starts empty and is not used here; each stored tip is wrapped in an
            // editable PowerChekTip.
            _chooser = new LeftRightChooser<PowerChekTip>(Enumerable.Empty<PowerChekTip>(), _device.StoredTips.Select(t => new PowerChekTip(t)));
            // Relays chooser changes under this class's property names so bindings on SelectedTip
            // and Tips refresh.
            _chooser.PropertyChanged += (o, e) =>
                {
                    switch (e.PropertyName)
                    {
                        case "RightSelectedItem":
                            NotifyPropertyChanged("SelectedTip");
                            break;
                        case "RightItems":
                            NotifyPropertyChanged("Tips");
                            break;
                    }
                };
            // When tips are not loaded yet, the selection and snapshot are left to
            // device_PropertyChanged; otherwise they are set now. A device index outside
            // 0..Count-1 selects nothing, e.g. index 3 with 3 tips.
            if (!_device.TipsInitialized)
            {
                _device.BeginInitializeTips();
            }
            else
            {
                int tipIndex = _device.SelectedTipIndex;
                if (tipIndex >= 0 && tipIndex < Tips.Count)
                {
                    SelectedTip = Tips[tipIndex];
                }
                // The copies are separate objects, so later edits to the live tips do not alter
                // the snapshot.
                _originalTips = Tips.Select(t => new PowerChekTip(t.Name, t.Offset)).ToList();
            }
            _msgBoxSvc = msgBoxSvc;
            _addTipCmd = new CATActionCommand(this, "AddTip", AddTipImpl);
            _deleteTipCmd = new CATActionCommand<PowerChekTip>(this, "DeleteTip", DeleteTipImpl);
            ValidationErrors = new List<string>();
        }

        #region ITipSetup Members

        public ReadOnlyObservableCollection<PowerChekTip> Tips { get { return _chooser.RightItems; } }

        public PowerChekTip SelectedTip
        {
            get { return _chooser.RightSelectedItem; }
            set { _chooser.RightSelectedItem = value; }
        }

        public ICATCommand MoveUp { get { return _chooser.MoveUp; } }
        public ICATCommand MoveDown { get { return _chooser.MoveDown; } }

        public ICATCommand AddTip { get { return _addTipCmd; } }
        private void AddTipImpl()
        {
            // Appended to the edited list. ValidateInputs rejects the list later if this tip's
            // name is blank.
            _chooser.AddRightItem(new PowerChekTip());
        }
        public ICATCommand<PowerChekTip> DeleteTip { get { return _deleteTipCmd; } }
        private void DeleteTipImpl(PowerChekTip tip)
        {
            _chooser.RemoveRightItem(tip);      
        }

        #endregion

        #region IValidateInputs Members

        public IList<string> ValidationErrors
        {
            get;
            private set;
        }

        private void pckTips_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs when the device finishes its background load. It rebuilds both chooser sides from
        /// the loaded tips, restores the selection when the index is in range, and takes the
        /// snapshot that TrackChanges compares against.
        /// </summary>
        private void device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TipsInitialized":
                    if (_device.TipsInitialized)
                    {
                        _chooser.ResetCollections(Enumerable.Empty<PowerChekTip>(), _device.StoredTips.Select(t => new PowerChekTip(t)));
                        int tipIndex = _device.SelectedTipIndex;
                        if (tipIndex >= 0 && tipIndex < Tips.Count)
                        {
                            SelectedTip = Tips[tipIndex];
                        }
                        _originalTips = Tips.Select(t => new PowerChekTip(t.Name, t.Offset)).ToList();
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so each call raises at most one
        /// ValidationFailed. The order is: over capacity (e.g. 11 tips against a capacity of 10),
        /// then an empty list, then any blank or whitespace name, then the first entry in
        /// ValidationErrors.
        /// </summary>
        public bool ValidateInputs()
        {
            bool ok = true;
            if (_chooser.RightItems.Count > _device.StoredTipCapacity)
            {
                ok = false;
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("Chooser.RightItems.Count", MiscUtils.FormatAux("MaxStoredTipError".Localize(), _device.StoredTipCapacity)));
                }
            }
            else if (_chooser.RightItems.Count == 0)
            {
                ok = false;
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("Chooser.RightItems.Count", "MinStoredTipError".Localize()));
                }
            }
            else if (_chooser.RightItems.FirstOrDefault(t => t.Name.IsNullOrWhiteSpace()) != null)
            {
                ok = false;
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("Name", "BlankTipNameError".Localize()));
                }
            }
            else if (ValidationErrors.Count > 0)
            {
                ok = false;
                if (ValidationFailed != null)
                {
                    ValidationFailed(this, new ValidationFailedEventArgs("", ValidationErrors[0]));
                }
            }
            return ok;
        }

        public event EventHandler<ValidationFailedEventArgs> ValidationFailed;
        #endregion

        public override void CommitChanges()
        {            
            // The device is written only when the chooser reports structural changes or some tip
            // has edits; otherwise only the selected index is sent.
            if (_chooser.CollectionsChanged || TipsHaveChanges())
            {
                //this operation may take a while
                BusyItem busyNote = _noteSvc.PostBusyItem("PowerChekTipSetup.CommitChanges");
                // The busy note is dismissed in finally, so it does not stay up if a device
                // command throws.
                try
                {
                    // The whole list is sent, not a diff. On PowerChekDevice this deletes every
                    // tip on the device and adds these in order.
                    _device.SetStoredTips.ExecuteNow(_chooser.RightItems.Select(t => t.ToStoredTip()));
                    // The selection is sent after the list so the index refers to the new order.
                    // IndexOf returns -1 when nothing is selected, and then no index is sent.
                    int index = Tips.IndexOf(SelectedTip);
                    if (index >= 0)
                    {
                        _device.SetSelectedTipIndex.ExecuteNow(index);
                    }
                    TrackChanges();
                }
                finally
                {
                    busyNote.Dismiss();
                }
            }
            else
            {
                int index = Tips.IndexOf(SelectedTip);
                if (index >= 0)
                {
                    _device.SetSelectedTipIndex.ExecuteNow(index);
                }
            }            
        }

        /// <summary>
        /// Tips are matched by OriginalName against the snapshot names. For example, snapshot A,B,C
        /// and current original names B,A,null give persisted A,B, added 1, removed 1 (C), and
        /// changedSort true because A moved from index 0 to 1. Renames and offset edits are counted
        /// only among persisted tips.
        /// </summary>
        private void TrackChanges()
        {
            // Counting added/removed/changed tips

            //If the OriginalTips list or the device was not initialized, returning
            try
            {
                if (_originalTips != null)
                {
                    List<string> originalNames = _originalTips.Select(t => t.Name).ToList();
                    List<string> newOriginalNames = Tips.Select(t => t.OriginalName).ToList();

                    List<string> persistedNames = originalNames.Intersect(newOriginalNames).ToList();

                    int added = newOriginalNames.Except(originalNames).Count();
                    int removed = originalNames.Except(newOriginalNames).Count();

                    Dictionary<string, PowerChekTip> persistedTips =
                        Tips.Where(t => t.OriginalName != null).ToDictionary(t => t.OriginalName);

                    int changedNames = 0;
                    int changedOffsets = 0;
                    foreach (string name in persistedNames)
                    {
                        PowerChekTip tip = persistedTips[name];
                        if (tip.OriginalName != tip.Name)
                        {
                            changedNames++;
                        }
                        if (tip.OriginalOffset != tip.Offset)
                        {
                            changedOffsets++;
                        }
                    }

                    var originalIndexDict = new Dictionary<string, int>();
                    for (int i = 0; i < originalNames.Count; i++)
                    {
                        originalIndexDict[originalNames[i]] = i;
                    }
                    var newIndexDict = new Dictionary<string, int>();
                    for (int i = 0; i < newOriginalNames.Count; i++)
                    {
                        string newName = newOriginalNames[i];
                        // Tips without an OriginalName cannot be persisted ones, so they are left
                        // out of the index map.
                        if (newName != null)
                        {
                            newIndexDict[newOriginalNames[i]] = i;
                        }
                    }

                    bool changedSort = false;
                    foreach (string persistedName in persistedNames)
                    {
                        // Compares absolute positions, so removing or inserting a tip ahead of a
                        // kept one also counts as a sort change.
                        if (originalIndexDict[persistedName] != newIndexDict[persistedName])
                        {
                            changedSort = true;
                            break;
                        }
                    }

                    var cntDict = new Dictionary<string, string>
                                      {
                                          {"added", added.ToInvariantString()},
                                          {"removed", removed.ToInvariantString()},
                                          {"changedName", changedNames.ToInvariantString()},
                                          {"changedOffset", changedOffsets.ToInvariantString()},
                                          {"changedSort", changedSort ? "true" : "false"},
                                      };
                    Analytics.ActivityMonitor.Instance.TrackEvent("Device Setup", "PowerChek Tip Management", cntDict, false);
                }
            }
            catch
            {
                // Tracking failures must not break committing the tips.
            }
        }

        /// <summary>
        /// Detaches from the device so it no longer calls into this setup after it closes.
        /// </summary>
        public override void DoFinalClose(bool changesCommitted)
        {
            _device.PropertyChanged -= device_PropertyChanged;
        }

        /// <summary>
        /// True if any edited tip reports HasChanges; CommitChanges combines this with the
        /// chooser's CollectionsChanged.
        /// </summary>
        private bool TipsHaveChanges()
        {
            foreach (PowerChekTip tip in _chooser.RightItems)
            {
                if (tip.HasChanges)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
