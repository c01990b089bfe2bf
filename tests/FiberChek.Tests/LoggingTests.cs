/*
 * Writes two events through EVTARARollingFileAppender in binary format into a private log4net
 * repository, then shuts the repository down. It then reads the file back with OpenLogFile and
 * checks each message, their order and a level.
 */
using EVTARA.FIT.Logging;
using log4net.Core;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace FiberChek.Tests
{
    public class LoggingTests
    {
        // The troubleshooting job sends the binary log files; they must read back as the events written.
        [Fact]
        public void BinaryLogFileReadsBackItsEvents()
        {
            var folder = Path.Combine(Path.GetTempPath(), "fc-log-" + Guid.NewGuid().ToString("N"));
            // A repository with a GUID name keeps this appender away from the default repository
            // and other tests' loggers.
            var repository = (Hierarchy)log4net.LogManager.CreateRepository(Guid.NewGuid().ToString());
            var appender = new EVTARARollingFileAppender
            {
                FileFolder = folder,
                FileName = "test.log",
                Format = StreamFormat.Binary,
                Layout = new log4net.Layout.PatternLayout("%message"),
            };
            // log4net appenders apply their property settings on ActivateOptions, so it runs
            // before the appender is attached.
            appender.ActivateOptions();
            repository.Root.AddAppender(appender);
            repository.Root.Level = Level.All;
            repository.Configured = true;

            var log = log4net.LogManager.GetLogger(repository.Name, "Inspection");
            log.Info("first event");
            log.Warn("second event");
            // Shutdown closes the appenders, so the file is complete before it is opened below.
            repository.Shutdown();

            IList<LoggingEvent> events;
            Assert.True(EVTARARollingFileAppender.OpenLogFile(Path.Combine(folder, "test.log"), out events));
            Assert.Equal(new[] { "first event", "second event" }, events.Select(e => e.RenderedMessage).ToArray());
            // The binary form keeps each event's level, not only its text: the second event reads
            // back as Warn.
            Assert.Equal(Level.Warn, events[1].Level);
            Directory.Delete(folder, true);
        }
    }
}
