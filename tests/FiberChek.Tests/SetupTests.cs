/*
 * Drives the Settings pages' setup classes against real settings nodes and file stores. Each page
 * edits its own copy, and only CommitChanges writes to the shared FCMobileSettings nodes, the
 * InfoFileStore files or the profile store. Tests check that nothing is written before commit and
 * what is written after it, and that a page committed later doesn't undo another page's change.
 * The local ProfileStore and Notifications classes give PCProfilesSetup an in-memory store and a
 * notification service that does nothing.
 */
using System;
using System.IO;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using Unity;
using Xunit;

namespace FiberChek.Tests
{
    public class SetupTests
    {
        // Settings > OPM: the page edits a copy; only committing writes it to the OPM and reporting settings.
        [Fact]
        public void OPMSoftwareSetupWritesSettingsOnCommitOnly()
        {
            var settings = new FCMobileSettings();
            settings.OPM.LogFileBaseName = "OPMLog";
            settings.Reporting.LinkOPMWithReport = false;
            var setup = new OPMSoftwareSetup(new DictionaryEventScope(new NullLoggerFactory()), new NullLoggerFactory(),
                settings.OPM, settings.Reporting, new string[0]);
            string changed = null;
            setup.PropertyChanged += (s, e) => changed = e.PropertyName;

            // These edits go to setup.Settings, a copy: the asserts below find settings.OPM and
            // Reporting unchanged until commit.
            setup.Settings.LogFileBaseName = "Site7";
            setup.Settings.AutoLoggingInterval = TimeSpan.FromMinutes(5);
            setup.LinkOPMWithReport = true;
            Assert.Equal("LinkOPMWithReport", changed);
            // The preview is built from the edited copy, so it already begins with Site7 and an
            // underscore.
            Assert.StartsWith("Site7_", setup.LogFileNamePreview);
            Assert.Equal("OPMLog", settings.OPM.LogFileBaseName);
            Assert.False(settings.Reporting.LinkOPMWithReport);

            setup.CommitChanges();
            Assert.Equal("Site7", settings.OPM.LogFileBaseName);
            Assert.Equal(TimeSpan.FromMinutes(5), settings.OPM.AutoLoggingInterval);
            Assert.True(settings.Reporting.LinkOPMWithReport);
        }

        class ProfileStore : IProfileStore
        {
            public System.Collections.Generic.List<InspectionProfile> Profiles = new System.Collections.Generic.List<InspectionProfile>();
            public event EventHandler ChangesCommitted;
            public System.Collections.Generic.IEnumerable<InspectionProfile> GetProfiles() { return Profiles; }
            public void CommitChanges(System.Collections.Generic.IEnumerable<InspectionProfile> saved, System.Collections.Generic.IEnumerable<InspectionProfile> deleted)
            {
                // Drops the deleted profiles, then adds the saved ones through Union, which skips
                // any equal to a kept profile, before raising ChangesCommitted.
                Profiles = Profiles.Except(deleted).Union(saved).ToList();
                ChangesCommitted?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Every notification hook is empty; an instance is registered in the Unity container
        /// passed to PCProfilesSetup.
        /// </summary>
        class Notifications : NotificationServiceBase
        {
            protected override void OnTopBusyMessageChanged() { }
            protected override void OnTopBusyTypeCodeChanged() { }
            protected override void OnIsBusyChanged() { }
            protected override void OnTopErrorMessageChanged() { }
            protected override void OnTopErrorTypeCodeChanged() { }
        }

        // Settings > Profiles: a profile added to the microscope's list and moved up is stored active, in its new place.
        [Fact]
        public void ProfilesSetupAddsAndReordersProfiles()
        {
            var store = new ProfileStore();
            foreach (var name in new[] { "SM UPC", "SM APC", "MM UPC" })
            {
                var profile = InspectionProfile.NewDefaultProfile(MicroscopeType.FBPi);
                profile.Name = name;
                // SM UPC and SM APC are active at sort indexes 0 and 1, and MM UPC is inactive at
                // index 2.
                profile.Metadata.IsActive[MicroscopeType.FBPi] = name != "MM UPC";
                profile.Metadata.SortIndex[MicroscopeType.FBPi] = store.Profiles.Count;
                store.Profiles.Add(profile);
            }
            var container = new UnityContainer();
            container.RegisterInstance<INotificationService>(new Notifications());
            var setup = new PCProfilesSetup(store, container, null, new RuntimePropertyScope(),
                new DictionaryEventScope(new NullLoggerFactory()), new NullLoggerFactory());
            setup.SelectedMicroscopeType = MicroscopeType.FBPi;
            setup.Load();
            // Only active profiles appear in the right list, in sort order, and MM UPC is the
            // single item on the left.
            Assert.Equal(new[] { "SM UPC", "SM APC" }, setup.Chooser.RightItems.Select(p => p.Name));

            setup.Chooser.LeftSelectedItem = setup.Chooser.LeftItems.Single();
            // MM UPC lands last in the right list. One MoveUp then moves it from index 2 to index
            // 1, giving SM UPC, MM UPC, SM APC.
            setup.Chooser.MoveRight.ExecuteNow();
            setup.Chooser.RightSelectedItem = setup.Chooser.RightItems.Single(p => p.Name == "MM UPC");
            setup.Chooser.MoveUp.ExecuteNow();
            // Commit writes the new order as SortIndex values and marks all three profiles active.
            setup.CommitChanges();

            var stored = store.Profiles.OrderBy(p => p.Metadata.SortIndex[MicroscopeType.FBPi]).ToList();
            Assert.Equal(new[] { "SM UPC", "MM UPC", "SM APC" }, stored.Select(p => p.Name));
            Assert.True(stored.All(p => p.Metadata.IsActive[MicroscopeType.FBPi]));
        }

        /// <summary>
        /// Builds a unique path only; the folder isn't created here.
        /// </summary>
        static string NewDataFolder()
        {
            return Path.Combine(Path.GetTempPath(), "SetupTests" + Guid.NewGuid().ToString("N"));
        }

        // Settings > User Info: the page's changes and its custom field go to the store's file on commit and are read back.
        [Fact]
        public void UserInfoSetupCommitWritesTheStoreFile()
        {
            string folder = NewDataFolder();
            var scope = new DictionaryEventScope(new NullLoggerFactory());
            var setup = new UserInfoSetup(scope, new NullLoggerFactory(), new InfoFileStore(folder), new FCMobileSettings().Reporting);
            setup.UserInfo.Company = "Acme Fiber";
            setup.UserInfo.FiberID.Index = 7;
            // Each AddCustomUserField adds a field. The second is never named, and only Pole
            // appears among the stored names below.
            setup.AddCustomUserField();
            setup.CustomUserField1.Name = "Pole";
            setup.CustomUserField1.Value = "P-12";
            setup.AddCustomUserField();
            // Before commit, a new store on the same folder still reads an empty company, so
            // nothing has been written yet.
            Assert.Empty(new InfoFileStore(folder).GetUserInfo().Company);

            setup.CommitChanges();
            var stored = new InfoFileStore(folder).GetUserInfo();
            Assert.Equal("Acme Fiber", stored.Company);
            Assert.Equal(7, stored.FiberID.Index);
            Assert.Equal(new[] { "Pole" }, stored.GetCustomFieldNames());
            Assert.Equal("P-12", stored.GetCustomFieldValue("Pole"));
            // A new page over the same folder loads Pole from the file as its first custom field's
            // name.
            Assert.Equal("Pole", new UserInfoSetup(scope, new NullLoggerFactory(), new InfoFileStore(folder), new FCMobileSettings().Reporting).CustomUserField1.Name);
        }

        // Settings > Test Info: Auto Increment unticked stays off when the Archiving page, committed after it, writes its copy.
        [Fact]
        public void TestInfoAutoIncrementOffSurvivesReportOptionsCommit()
        {
            var store = new InfoFileStore(NewDataFolder());
            var reporting = new FCMobileSettings().Reporting;
            var scope = new DictionaryEventScope(new NullLoggerFactory());
            // Both pages share one store and one Reporting node. The Archiving page is built
            // before Auto Increment changes, so its copy still has it on.
            var reportOptions = new ReportOptionsSetup(scope, new NullLoggerFactory(), store, reporting);
            var testInfo = new JobInfoSetup(scope, new NullLoggerFactory(), store, null, reporting);
            Assert.True(testInfo.AutoIncrement);

            testInfo.AutoIncrement = false;
            testInfo.CommitChanges();
            // The Archiving page commits last and writes its copy, yet AutoIncrementFiberID must
            // stay false afterwards.
            reportOptions.CommitChanges();
            Assert.False(reporting.AutoIncrementFiberID);
        }

        // Settings > Archiving: the page edits a copy of the Reporting node; commit writes it, the naming fields and the separator.
        [Fact]
        public void ReportOptionsSetupCommitWritesReportingAndNaming()
        {
            string folder = NewDataFolder();
            var store = new InfoFileStore(folder);
            var userInfo = store.GetUserInfo();
            userInfo.Company = "Acme";
            userInfo.FiberID.Name = "F";
            store.PutUserInfo(userInfo);
            var reporting = new FCMobileSettings().Reporting;
            reporting.Folder = folder;
            var setup = new ReportOptionsSetup(new DictionaryEventScope(new NullLoggerFactory()), new NullLoggerFactory(), store, reporting);
            // With only Fiber ID active, the example is its name F and index 1 joined by a space.
            Assert.Equal("F 1", setup.FileNameExample);

            setup.FieldChooser.LeftSelectedItem = setup.FieldChooser.LeftItems.Single(f => f.Name == "Company");
            setup.FieldChooser.MoveRight.ExecuteNow();
            setup.FieldSeparator = FieldSeparator.Dash;
            // With the dash separator and Company moved in after Fiber ID, the example becomes
            // F-1-Acme, with the dash also between name and index.
            Assert.Equal("F-1-Acme", setup.FileNameExample);
            setup.Settings.Layout = ReportLayout.Consolidated;
            setup.Settings.Folder = "relative/folder";
            // A relative folder fails validation, while a full path under the data folder passes.
            Assert.False(setup.ValidateInputs());
            setup.Settings.Folder = Path.Combine(folder, "Reports");
            Assert.True(setup.ValidateInputs());
            // Validation reads the copy, so reporting keeps Standard until commit.
            Assert.Equal(ReportLayout.Standard, reporting.Layout);

            setup.CommitChanges();
            Assert.Equal(ReportLayout.Consolidated, reporting.Layout);
            Assert.Equal(Path.Combine(folder, "Reports"), reporting.Folder);
            var stored = new InfoFileStore(folder).GetUserInfo();
            // The separator is stored in the user info file as its character, and the active
            // fields keep their chooser order.
            Assert.Equal("-", stored.FieldSeparatorField.Value);
            Assert.Equal(new[] { "Fiber ID", "Company" }, stored.Fields.Where(f => f.IsActive).OrderBy(f => f.SortIndex).Select(f => f.Name));
        }
    }
}
