/*
 * Checks that inspection profiles survive storage. A default FVi profile is edited, written to a
 * temporary file and read back. A duplicated profile is committed and then reverted. A handset's
 * text profile is parsed under a German locale. The tests share no state except the thread
 * culture, which the last test changes and then restores.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SmartClassFiber;
using Xunit;

namespace FiberChek.Tests
{
    public class ProfileTests
    {
        // Analysis profiles are exported to and imported from .pro files.
        [Fact]
        public void ProfileFileKeepsZonesCriteriaAndMetadata()
        {
            // Only a few fields are edited below, so the later asserts on the zone name
            // "Cladding", the outer diameter 120 and the unbounded dirt area check that untouched
            // default values also survive the file.
            var profile = InspectionProfile.NewDefaultProfile(MicroscopeType.FVi);
            profile.Name = "SM UPC";
            profile.Criteria.MaxCoreSaturationPercent = 40;
            profile.Criteria.Zones[0].MaximumNumScratches = 0;
            profile.Criteria.Zones[1].MaximumDefectDiameter = 5;
            profile.Criteria.NumberOfZones = 2;
            profile.Metadata.SortIndex[MicroscopeType.FVi] = 4;

            // GetTempFileName creates an empty file, which WriteToFile is expected to fill. The
            // file is removed before the asserts, so they compare only the profile that was read
            // back.
            var file = Path.GetTempFileName();
            profile.WriteToFile(file);
            var read = new InspectionProfile(file);
            File.Delete(file);

            Assert.Equal("SM UPC", read.Name);
            Assert.Equal(profile.UID, read.UID);
            Assert.Equal(40, read.Criteria.MaxCoreSaturationPercent);
            Assert.Equal(2, read.Criteria.NumberOfZones);
            Assert.Equal("Cladding", read.Criteria.Zones[1].Name);
            Assert.Equal(120, read.Criteria.Zones[1].OuterDiameter);
            Assert.Equal(0, read.Criteria.Zones[0].MaximumNumScratches);
            Assert.Equal(5, read.Criteria.Zones[1].MaximumDefectDiameter);
            Assert.Equal(double.MaxValue, read.Criteria.Zones[1].MaximumDirtArea);
            // Colours are compared through ToArgb because System.Drawing Color equality also
            // weighs whether a colour was created by name, and a file round trip need not keep
            // that.
            Assert.Equal(profile.Criteria.Zones[1].OuterDiameterColor.ToArgb(), read.Criteria.Zones[1].OuterDiameterColor.ToArgb());
            Assert.True(read.Metadata.IsAssociated[MicroscopeType.FVi]);
            Assert.Equal(4, read.Metadata.SortIndex[MicroscopeType.FVi]);
            // Equal checksums over the whole profile catch any field that the asserts above do not
            // name.
            Assert.Equal(profile.ComputeChecksum(), read.ComputeChecksum());
        }

        // Reverting after a commit goes back to the committed profile, which is neither new nor a copy.
        [Fact]
        public void CommittedCopyStaysCommittedOnRevert()
        {
            var copy = InspectionProfile.NewDefaultProfile(MicroscopeType.FVi).Duplicate();
            copy.Metadata.CommitChanges();
            // Revert follows straight after the commit, so the state it returns to is the one just
            // committed.
            copy.Metadata.RevertChanges();

            Assert.False(copy.Metadata.IsCopy);
            Assert.False(copy.Metadata.IsNewProfile);
        }

        // A handset's profile file is read alike on a phone whose locale writes a decimal comma.
        [Fact]
        public void HandsetProfileIsReadAlikeUnderACommaDecimalLocale()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so a parser that followed the current culture
            // would not read "62.5" as 62.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Entries are separated by carriage returns and the name is quoted, as in the
                // handset's file.
                var read = SmartFiberFile.ParseProfileData(Encoding.UTF8.GetBytes("profilename \"MM\"\rcorediam 62.5\rcladdingdiam 125\r"));

                Assert.Equal(62.5, read[ProfileKeys.corediam]);
                Assert.Equal(125.0, read[ProfileKeys.claddingdiam]);
            }
            finally
            {
                // CurrentCulture belongs to the test thread, so it is restored in finally even
                // when an assert fails, and later tests on that thread are not affected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
