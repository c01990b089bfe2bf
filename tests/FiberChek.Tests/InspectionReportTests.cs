/*
 * Tests for saving reports and support images, loading results back from png files, keeping png
 * text tags, and storing calibrations. The static constructor gives the environment an install
 * directory and a fresh temp data directory. Each test makes its own temp folder and removes it
 * once its asserts pass.
 */
using System;
using System.IO;
using System.Linq;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Archive;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reports;
using Xunit;

namespace FiberChek.Tests
{
    public class InspectionReportTests
    {
        static InspectionReportTests()
        {
            // Set only when still null, so values set elsewhere in the test run are kept.
            if (FCProEnvironment.InstallDirectory == null)
                FCProEnvironment.InstallDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // A new folder name for each run, so FCPDatabase, which reads AppDataDirectory, starts
            // with no stored calibrations. All tests of this class within one run share it.
            if (FCProEnvironment.AppDataDirectory == null)
                FCProEnvironment.AppDataDirectory = Path.Combine(Path.GetTempPath(), "FiberChekTests" + Guid.NewGuid().ToString("N"));
        }

        // Saving an inspection report writes the HTML report with its metadata, which the archive reads back.
        [Fact]
        public void SavedReportIsReadBackByTheArchive()
        {
            var evaluation = new EvaluationResult { PassesAll = false };
            evaluation.Zones.Add(new ZoneEvaluationResult { Name = "Core", PassesAll = true });
            evaluation.Zones.Add(new ZoneEvaluationResult { Name = "Cladding", PassesAll = false, TotalScratchCount = 3 });
            var profile = InspectionProfile.NewDefaultProfile(MicroscopeType.FVi);
            profile.Name = "SM UPC";
            // The same evaluation serves as both the combined and the low-mag result.
            var result = new CombinedInspectionResult { FiberName = "Fiber 7", CombinedEvaluation = evaluation };
            result.LowMagResult = new SingleInspectionResult { Profile = profile, Evaluation = evaluation };
            // The parser reads this JSON back from the written HTML, hence the OverallResult and
            // ProfileName asserts.
            result.AuxInfoPersistent.Set("JSONData", "{\"OverallResult\":\"fail\",\"ProfileName\":\"SM UPC\"}");
            var userInfo = new UserInfo { Company = "ACME", JobID = "J-12" };

            var report = new InspectionReport { CombinedInspectionResult = result, UserInfo = userInfo, ReportLayout = ReportLayout.Standard };
            string written = null;
            // Checked straight after the save call, so the event must be raised before
            // SaveInspectionReport returns.
            report.WriteToDiskCompleted += (s, e) => written = e.FilePath;
            string folder = Path.Combine(Path.GetTempPath(), "FiberChekReport" + Guid.NewGuid().ToString("N"));
            // The folder is not created here, so the save must create it.
            FCProCore.App.SaveInspectionReport(report, Path.Combine(folder, "Fiber 7.html"), ReportFormat.HTML, false);

            Assert.Equal(Path.Combine(folder, "Fiber 7.html"), written);
            string html = File.ReadAllText(written);
            Assert.Contains("ACME", html);
            // The angle brackets make it match the title only as element text.
            Assert.Contains(">Fiber Inspection<", html);
            Assert.Contains("Cladding", html);
            var metadata = new InspectionReportParser().parse(written);
            Assert.Equal("fail", metadata.GetString("OverallResult"));
            Assert.Equal("SM UPC", metadata.GetString("ProfileName"));
            Directory.Delete(folder, true);
        }

        // A support image whose saved result holds a type that results are not made of is not opened.
        [Fact]
        public void SupportImageHoldingAForeignTypeIsNotOpened()
        {
            var fiber = new CombinedInspectionResult();
            fiber.LowMagResult = new SingleInspectionResult { Image = new FCProImage(new Image8BitGrayscale(8, 8)) };
            var reading = new EVTARA.FIT.USBPowerMeter.OPMRecord();
            // Uri is in the System namespace, which MappedSerializationBinder.IsAllowed accepts
            // neither as a listed type nor as a listed namespace.
            reading.AuxInfo.Set("Link", new Uri("http://example.com/"));
            fiber.LinkedOPMReadings.Add(reading);
            string folder = Path.Combine(Path.GetTempPath(), "FiberChekReport" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ReportUtils.SaveSupportFiles(fiber, "<Report/>", folder, "Fiber 2");

            var type = CombinedInspectionResult.SerializationType.LowMag;
            var read = CombinedInspectionResult.LoadFromPngFile(Path.Combine(folder, "Fiber 2[lowmag].png"), ref type);
            Directory.Delete(folder, true);

            // The refusal shows as a null result, not as an exception reaching the test.
            Assert.Null(read);
        }

        // A consolidated PDF report is made by the PDF engine from the report's HTML; the engine's failure reaches
        // the caller instead of the HTML being left as the report.
        [Fact]
        public void ConsolidatedPdfReportIsMadeByThePdfEngine()
        {
            // A stylesheet that turns any input into an empty html document, placed where the
            // consolidated report looks for it, so the HTML step succeeds and only the PDF step is
            // tested.
            File.WriteAllText(Path.Combine(FCProCore.App.InstallDirectory, "MultiFiberReport.xslt"),
                "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\"><html/></xsl:template></xsl:stylesheet>");
            string folder = Path.Combine(Path.GetTempPath(), "FiberChekReport" + Guid.NewGuid().ToString("N"));
            var report = new InspectionReport(Path.Combine(folder, "cache")) { ReportLayout = ReportLayout.Consolidated };
            report.InspectionResults.Add(new CombinedInspectionResult { FiberName = "Fiber 1" });

            // The report's cache folder is under this folder, so cleanup removes both.
            Assert.Throws<NotSupportedException>(() => FCProCore.App.SaveInspectionReport(report, Path.Combine(folder, "Job 3.pdf"), ReportFormat.PDF, false));
            Directory.Delete(folder, true);
        }

        // Support images saved beside reports open as their own fiber's result with its comments, even when another
        // fiber's name in the folder starts with the same name.
        [Fact]
        public void SupportImagesOpenAsTheirOwnFiber()
        {
            var fiber1 = new CombinedInspectionResult { InspectionCode = ErrorCode.Inspection_LowMag_CoreSaturated, Comments = "cleaned twice" };
            fiber1.LowMagResult = new SingleInspectionResult { Image = new FCProImage(new Image8BitGrayscale(8, 8)) };
            // "Fiber 1" is a prefix of "Fiber 10", and only fiber 10 has a high-mag image, so a
            // loader that matched files by prefix would attach it to fiber 1.
            var fiber10 = new CombinedInspectionResult { InspectionCode = ErrorCode.Inspection_Fail_Unacceptable_Scratch };
            fiber10.HighMagResult = new SingleInspectionResult { Image = new FCProImage(new Image8BitGrayscale(8, 8)) };
            string folder = Path.Combine(Path.GetTempPath(), "FiberChekReport" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ReportUtils.SaveSupportFiles(fiber1, "<Report/>", folder, "Fiber 1");
            ReportUtils.SaveSupportFiles(fiber10, "<Report/>", folder, "Fiber 10");

            var type = CombinedInspectionResult.SerializationType.LowMag;
            var read = CombinedInspectionResult.LoadFromPngFile(Path.Combine(folder, "Fiber 1[lowmag].png"), ref type);
            Directory.Delete(folder, true);

            // Null shows that no file of fiber 10 was picked up; the code and comment come from
            // fiber 1's own data.
            Assert.Null(read.HighMagResult);
            Assert.Equal(ErrorCode.Inspection_LowMag_CoreSaturated, read.InspectionCode);
            Assert.Equal("cleaned twice", read.Comments);
        }

        // A png loaded and saved again keeps the text tags it was read with.
        [Fact]
        public void ResavedPngKeepsItsTextTags()
        {
            string folder = Path.Combine(Path.GetTempPath(), "FiberChekPng" + Guid.NewGuid().ToString("N"));
            var png = new PngImageBase { Image = new Image8BitGrayscale(8, 8) };
            png.SetTextTag("JSONData", "{\"OverallResult\":\"pass\"}");
            // The folder does not exist yet, so Save must create it.
            png.Save(Path.Combine(folder, "first.png"));
            var loaded = new PngImageBase();
            loaded.Load(Path.Combine(folder, "first.png"));
            // Saving a loaded image is the step under test: the tag must come from what Load read,
            // not from a SetTextTag call.
            loaded.Save(Path.Combine(folder, "second.png"));

            var read = new PngImageBase();
            read.Load(Path.Combine(folder, "second.png"));
            Directory.Delete(folder, true);
            Assert.Equal("{\"OverallResult\":\"pass\"}", read.GetTextTag("JSONData"));
        }

        // A calibration and its password are stored and read back by a new store.
        [Fact]
        public void CalibrationIsStoredAndReadBack()
        {
            var calibration = new Calibration { Name = "Tip 1", MicroscopeName = "P5000i 1234", MicronsPerPixel = 0.45, LowMagExposureLive = 12 };
            // A new store each time: stores load their files lazily and cache them, so fresh
            // instances prove the data reached disk. With saveToDisk left at true, this writes
            // both files at once.
            new FCPDatabase().SaveCalibration(calibration, true, true);
            // This store loads the saved calibration before SaveToDisk rewrites Calibrations.xml,
            // so the calibration survives the password write.
            new FCPDatabase().AddCalibrationPassword("P5000i 1234", "hash");

            var store = new FCPDatabase();
            // Single fails if "Tip 1" were stored twice in the shared data folder.
            var read = store.GetCalibrations().Single(c => c.Name == "Tip 1");
            Assert.Equal("P5000i 1234", read.MicroscopeName);
            Assert.Equal(0.45, read.MicronsPerPixel);
            Assert.Equal(12, read.LowMagExposureLive);
            Assert.Equal("hash", store.GetCalibrationsPasswordHash("P5000i 1234"));

            // DeleteCalibration writes to disk itself, so the new store below no longer finds it.
            store.DeleteCalibration(read);
            Assert.DoesNotContain(new FCPDatabase().GetCalibrations(), c => c.Name == "Tip 1");
        }
    }
}
