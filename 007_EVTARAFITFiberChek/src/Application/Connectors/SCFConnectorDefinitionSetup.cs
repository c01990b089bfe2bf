/*
 * Lets the user compare, copy, overwrite and delete connector definitions between two stores: the
 * left side is the computer store and the right side is the device store. Load reads both stores
 * on a thread-pool thread into snapshots keyed by UID and fills a left/right chooser with edit
 * models. Copies made through the chooser come back to DoCopyLeft/DoCopyRight, which ask before
 * overwriting a same-named entry. Those methods and DeleteImpl set a change flag for the side they
 * touch. CommitChanges relies on the snapshots taken by DoLoad: for each flagged side it saves
 * that side's current items and deletes snapshot entries whose UID has disappeared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.Logging;

#pragma warning disable 1591

namespace EVTARA.FIT.FiberChek.Application.Connectors
{
    public class SCFConnectorDefinitionSetup : SetupGroup
    {
        private IConnectorDefinitionStore _pcStore;
        private IConnectorDefinitionStore _deviceStore;
        /// <summary>
        /// Snapshots taken at load time, keyed by Metadata.UID; CommitChanges compares them with
        /// the chooser's items to find deletions.
        /// </summary>
        private IDictionary<Guid, IConnectorDefinition> _pcConnectors;
        private IDictionary<Guid, IConnectorDefinition> _deviceConnectors;
        private IMessageBoxService _msgBoxSvc;
        private ConnectorLeftRightChooser _chooser;
        /// <summary>
        /// Per-side dirty flags; a side whose flag is false is never written by CommitChanges.
        /// </summary>
        private bool _hasPCChanges;
        private bool _hasDeviceChanges;
        private CATActionCommand _deletedCmd;

        public SCFConnectorDefinitionSetup(IConnectorDefinitionStore pcStore, IConnectorDefinitionStore deviceStore, IMessageBoxService msgBoxSvc, IEventScope eventSvc, ILoggerFactory loggerFactory)
            : base(new LocalizedString("Connector Definitions"), eventSvc, loggerFactory, 
            MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed),
            MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed))
        {
            _pcStore = pcStore;
            _deviceStore = deviceStore;
            _msgBoxSvc = msgBoxSvc;
            _chooser = new ConnectorLeftRightChooser(this);
            _deletedCmd = new CATActionCommand(this, "DeleteConnector", DeleteImpl);
            // The delete command is enabled only while something is selected, and it is
            // re-evaluated each time the chooser raises a change for "SelectedItem".
            var deleteCmdEval = new PropertyEvaluator<bool>();
            deleteCmdEval.EvaluateFunction = () => _chooser.SelectedItem != null;
            deleteCmdEval.AddPropertyTrigger(_chooser, "SelectedItem");
            _deletedCmd.ConfigureCanExecuteStrategy(deleteCmdEval);
            // Starts unloaded so that the first Load call does the work.
            IsLoaded = false;
        }

        public ILeftRightChooser<IConnectorDefinition> Chooser
        {
            get { return _chooser; }
        }

        public ICATCommand DeleteConnector
        {
            get { return _deletedCmd; }
        }

        /// <summary>
        /// Returns at once; IsLoaded becomes true only after DoLoad finishes on the worker thread,
        /// and a later call after that does nothing.
        /// </summary>
        public override void Load()
        {
            if (!IsLoaded)
            {
                IsLoading = true;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    DoLoad();
                    IsLoading = false;
                    IsLoaded = true;
                });
            }
        }

        private void DoLoad()
        {
            // Each store must yield unique UIDs, because ToDictionary throws on a repeated key.
            _pcConnectors = _pcStore.GetConnectorDefinitions().ToDictionary(c => c.Metadata.UID);
            _deviceConnectors = _deviceStore.GetConnectorDefinitions().ToDictionary(c => c.Metadata.UID);

            // The chooser gets new edit models wrapping each definition, while the snapshots keep
            // the definitions keyed by their load-time UIDs.
            _chooser.ResetCollections(_pcConnectors.Values.Select(c => new ConnectorDefinitionEditModel(c)), _deviceConnectors.Values.Select(c => new ConnectorDefinitionEditModel(c)));
        }

        /// <summary>
        /// Called by the chooser to copy a right-side item to the left. Items are matched by exact,
        /// case-sensitive Name. When a left item has the same name, every answer returns null: Yes
        /// overwrites that left edit model in place and marks the computer side dirty, while No or
        /// Cancel changes nothing. Only a name with no match yields a new edit model, and it also
        /// marks the side dirty.
        /// </summary>
        private IConnectorDefinition DoCopyLeft(IConnectorDefinition source)
        {
            Logger.Trace("");
            var rightItem = source;
            var leftMatch = _chooser.LeftItems.Where(c => c.Name == rightItem.Name).ToArray().FirstOrDefault();
            if (leftMatch != null)
            {
                var msg = "A connector with the name \"{0}\" already exists on this computer.{1}Do you want to overwrite it?";
                msg = string.Format(msg, rightItem.Name, Environment.NewLine);
                var res = _msgBoxSvc.Show(msg, MessageBoxResponse.YesNoCancel, MessageBoxType.Question);
                // The cast works because left items come from DoLoad or from this method, and both
                // create ConnectorDefinitionEditModel instances.
                if (res == MessageBoxResponse.Yes)
                {
                    ((ConnectorDefinitionEditModel)leftMatch).CopyFrom(rightItem);
                    _hasPCChanges = true;
                }
                return null;
            }
            _hasPCChanges = true;
            return new ConnectorDefinitionEditModel(rightItem);
        }

        /// <summary>
        /// Mirror of DoCopyLeft for copying a left-side item to the device side, with the same null
        /// return on any name clash.
        /// </summary>
        private IConnectorDefinition DoCopyRight(IConnectorDefinition source)
        {
            Logger.Trace("");
            var leftItem = source;
            var rightMatch = _chooser.RightItems.Where(c => c.Name == leftItem.Name).ToArray().FirstOrDefault();
            if (rightMatch != null)
            {
                var msg = "A connector with the name \"{0}\" already exists on this device.{1}Do you want to overwrite it?";
                msg = string.Format(msg, leftItem.Name, Environment.NewLine);
                var res = _msgBoxSvc.Show(msg, MessageBoxResponse.YesNoCancel, MessageBoxType.Question);
                if (res == MessageBoxResponse.Yes)
                {
                    ((ConnectorDefinitionEditModel)rightMatch).CopyFrom(leftItem);
                    _hasDeviceChanges = true;
                }
                return null;
            }
            _hasDeviceChanges = true;
            return new ConnectorDefinitionEditModel(leftItem);
        }

        private void DeleteImpl()
        {
            // Repeats the can-execute check, since the command may be invoked without checking it
            // first.
            if (_chooser.SelectedItem == null)
                return;

            var msg = string.Format("Are you sure you want to delete the connector \"{0}\"?", _chooser.SelectedItem.Name);
            var res = _msgBoxSvc.Show(msg, "", MessageBoxResponse.YesNoCancel, MessageBoxType.Question);
            if (res != MessageBoxResponse.Yes)
                return;

            // Reference comparison decides which side the selection belongs to; if it matches
            // neither side, nothing is removed. The store itself is only changed later, in
            // CommitChanges.
            if (_chooser.SelectedItem == _chooser.LeftSelectedItem)
            {
                _chooser.RemoveLeftItem(_chooser.SelectedItem);
                _hasPCChanges = true;
            }
            else if (_chooser.SelectedItem == _chooser.RightSelectedItem)
            {
                _chooser.RemoveRightItem(_chooser.SelectedItem);
                _hasDeviceChanges = true;
            }
        }

        public override void CommitChanges()
        {
            // A closed setup writes nothing.
            if (IsClosed)
                return;

            if (_hasPCChanges)
            {
                // Example: snapshot UIDs {A, B, C} and current left items A, C and D give a
                // deletion list of [B], and A, C and D are passed as saved.
                var deleteConnectors = _pcConnectors.Keys.Except(_chooser.LeftItems.Select(c => c.Metadata.UID));
                var deleteConnectorsList = new List<IConnectorDefinition>();
                foreach (var guid in deleteConnectors)
                {
                    // Deletions are looked up in the snapshot, so the store receives the
                    // definition objects it returned at load.
                    deleteConnectorsList.Add(_pcConnectors[guid]);
                }

                // Every current left item is passed as saved, not only the edited ones.
                _pcStore.CommitChanges(_chooser.LeftItems, deleteConnectorsList);
            }

            if (_hasDeviceChanges)
            {
                var deleteConnectors = _deviceConnectors.Keys.Except(_chooser.RightItems.Select(c => c.Metadata.UID));
                var deleteConnectorsList = new List<IConnectorDefinition>();
                foreach (var guid in deleteConnectors)
                {
                    deleteConnectorsList.Add(_deviceConnectors[guid]);
                }

                _deviceStore.CommitChanges(_chooser.RightItems, deleteConnectorsList);
            }
        }

        /// <summary>
        /// Uses reference equality for items and itself as the sort comparer, so lists stay
        /// auto-sorted by Name.
        /// </summary>
        private class ConnectorLeftRightChooser : LeftRightChooser<IConnectorDefinition>, IComparer<IConnectorDefinition> 
        {
            private SCFConnectorDefinitionSetup _parent;

            public ConnectorLeftRightChooser(SCFConnectorDefinitionSetup parent)
                : base(null, null, ReferenceEqualityComparer<IConnectorDefinition>.Instance)
            {
                _parent = parent;
                EnableAutoSort = true;
                _sortComparer = this;
                // Turns on both copy directions; each copy is routed to the parent's DoCopyLeft or
                // DoCopyRight.
                _copyLeftCommand.IsSupportedStrategy.BaseValue = true;
                _copyRightCommand.IsSupportedStrategy.BaseValue = true;
            }

            protected override IConnectorDefinition DoCopyLeft(IConnectorDefinition source)
            {
                return _parent.DoCopyLeft(source);
            }

            protected override IConnectorDefinition DoCopyRight(IConnectorDefinition source)
            {
                return _parent.DoCopyRight(source);
            }

            public int Compare(IConnectorDefinition x, IConnectorDefinition y)
            {
                // String.CompareTo orders names with the current culture's rules.
                return x.Name.CompareTo(y.Name);
            }
        }
    }
}
