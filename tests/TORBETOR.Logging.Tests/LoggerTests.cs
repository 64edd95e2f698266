/*
 * xUnit tests for DefaultLogger and LoggingManager: each clears the thread's synchronization
 * context, logs, then polls the files with WaitFor because lines reach disk later. DefaultLogger
 * tests get a fresh temp folder from NewFolder and check per-level files, the line format, level
 * filtering, size rollover to .old and directory normalisation. LoggingManager tests check routing
 * to the shared default logger and to a logger given to Initialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace TORBETOR.Logging.Tests
{
    public class DefaultLoggerTests
    {
        internal static string NewFolder()
        {
            // The "N" Guid format gives 32 hex digits with no hyphens, so every call names a new
            // folder; the trailing slash lets callers write folder + "Warning.log".
            return Path.Combine(Path.GetTempPath(), "torbetor-logging-tests", Guid.NewGuid().ToString("N")) + "/";
        }

        /// <summary>
        /// Polls the file until it holds the text (the writer has no flush), for about 10 s.
        /// </summary>
        internal static string WaitFor(string path, string text)
        {
            string content = string.Empty;
            // Stops as soon as the text shows up, so a fast writer costs only one 50 ms sleep.
            for (int i = 0; i < 200 && !content.Contains(text); i++)
            {
                Thread.Sleep(50);
                try
                {
                    // A read that throws IOException keeps the last content and is retried on the
                    // next round instead of failing the test.
                    content = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
                }
                catch (IOException)
                {
                }
            }
            // After a timeout this fails with the last text read, which is empty if the file never
            // appeared.
            Assert.Contains(text, content);
            return content;
        }

        [Fact]
        public void GetWritesOneFilePerLevelIntoItsFolder()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            string folder = NewFolder();
            ILogger logger = DefaultLogger.Get(folder);

            logger.AddLog(LoggingLevel.Warning, "disk almost full");
            logger.AddLog(LoggingLevel.Error, "disk full");

            // The pattern allows exactly one line: a 24-character timestamp, " - ", the message
            // and one line ending.
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d:\d{4} - disk almost full\r?\n$", WaitFor(folder + "Warning.log", "disk almost full"));
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d:\d{4} - disk full\r?\n$", WaitFor(folder + "Error.log", "disk full"));
            // Info.log is expected to get this line even though nothing was logged at Info here,
            // so Get writes it by itself.
            WaitFor(folder + "Info.log", "First log after restart");
        }

        [Fact]
        public void LevelFilterDropsLinesBelowTheLevel()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            string folder = NewFolder();
            DefaultLogger logger = (DefaultLogger)DefaultLogger.Get(folder);

            logger.AddLog(LoggingLevel.Debug, "debug at info");
            logger.LoggingLevel = LoggingLevel.Debug;
            logger.AddLog(LoggingLevel.Debug, "debug at debug");
            // The earlier Debug line is missing although the later one arrived, which shows it was
            // dropped rather than delayed.
            Assert.DoesNotContain("debug at info", WaitFor(folder + "Debug.log", "debug at debug"));

            logger.LoggingLevel = LoggingLevel.Error;
            logger.AddLog(LoggingLevel.Warning, "warning at error");
            logger.AddLog(LoggingLevel.Error, "error at error");
            WaitFor(folder + "Error.log", "error at error");
            // Checked only after Error.log has its line, so the Warning line has had its chance to
            // be written.
            Assert.False(File.Exists(folder + "Warning.log"));
        }

        [Fact]
        public void FileOverTheSizeIsRenamedToOldBeforeTheNextLine()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            string folder = NewFolder();
            // Each line is 31 bytes: two fit under 40, the third finds the file over it.
            ILogger logger = DefaultLogger.Get(folder, 40);

            logger.AddLog(LoggingLevel.Warning, "one");
            logger.AddLog(LoggingLevel.Warning, "two");
            logger.AddLog(LoggingLevel.Warning, "new");

            // Trace: 24 + 3 + "one" 3 + newline 1 = 31 bytes; before "new" the file holds 62
            // bytes, over 40, so it becomes Warning.old and "new" starts a fresh Warning.log.
            string log = WaitFor(folder + "Warning.log", "new");
            Assert.DoesNotContain("one", log);
            string old = File.ReadAllText(folder + "Warning.old");
            Assert.Contains("one", old);
            Assert.Contains("two", old);
            Assert.DoesNotContain("new", old);
        }

        [Fact]
        public void LogDirectoryIsNormalisedAndFallsBackToTheDefault()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            string folder = NewFolder();
            DefaultLogger logger = (DefaultLogger)DefaultLogger.Get(folder);

            // Backslashes become slashes and a missing trailing slash is added; a value already in
            // that form stays unchanged.
            logger.LogDirectory = "logs\\app";
            Assert.Equal("logs/app/", logger.LogDirectory);
            logger.LogDirectory = "logs/app/";
            Assert.Equal("logs/app/", logger.LogDirectory);
            logger.LogDirectory = string.Empty;
            Assert.Equal("c:/TorbetorLogs/TORBETOR.Controls.WPF/", logger.LogDirectory);
            logger.LogDirectory = null;
            Assert.Equal("c:/TorbetorLogs/TORBETOR.Controls.WPF/", logger.LogDirectory);
            // Points the logger back at its temp folder rather than leaving it on the fixed
            // default path.
            logger.LogDirectory = folder;
        }
    }

    public class LoggingManagerTests
    {
        /// <summary>
        /// Records each call as the level name, a space and the message, e.g. "Error to recorder".
        /// </summary>
        private class RecordingLogger : ILogger
        {
            public List<string> Lines = new List<string>();

            public void AddLog(LoggingLevel _Level, string _Msg)
            {
                Lines.Add(_Level + " " + _Msg);
            }
        }

        [Fact]
        public void AddLogWithoutLoggerGoesToTheDefaultLogger()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            string message = "manager default " + Guid.NewGuid();

            LoggingManager.Instance.AddLog(LoggingLevel.Warning, message);

            // The folder is shared with other runs and tests, so the Guid in the message tells
            // this line apart.
            DefaultLoggerTests.WaitFor(DefaultLogger.Instance.LogDirectory + "Warning.log", message);
        }

        [Fact]
        public void InitializeForwardsToTheGivenLoggerUntilReset()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            RecordingLogger recorder = new RecordingLogger();
            string message = "back to default " + Guid.NewGuid();
            try
            {
                LoggingManager.Instance.Initialize(recorder);
                LoggingManager.Instance.AddLog(LoggingLevel.Error, "to recorder");
            }
            finally
            {
                // Resetting in finally puts LoggingManager.Instance back on the default logger
                // even if a step throws, so later tests are not left on the recorder.
                LoggingManager.Instance.Initialize(null);
            }
            LoggingManager.Instance.AddLog(LoggingLevel.Warning, message);

            // Only one line, so the Warning sent after the reset went to the default logger, not
            // the recorder.
            Assert.Equal(new[] { "Error to recorder" }, recorder.Lines);
            DefaultLoggerTests.WaitFor(DefaultLogger.Instance.LogDirectory + "Warning.log", message);
        }
    }
}
