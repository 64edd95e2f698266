/*
 * Queues log messages in memory and writes them from a background worker into one text file per
 * level inside a directory. AddLog filters by the instance's level and appends under m_Lock. The
 * worker wakes every 200 ms, drains the queue in order under the same lock and passes each item to
 * WriteLog. WriteLog creates the directory and file when needed, rolls an oversized file over to a
 * ".old" file, and appends a timestamped line. Instance is a shared singleton using the default
 * directory and size, while each Get call builds an independent instance with its own worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace TORBETOR.Logging
{
    public class DefaultLogger : ILogger
    {
        
        private static string BASE_DIR = "c:/TorbetorLogs/TORBETOR.Controls.WPF/";
        /// <summary>
        /// Default rollover threshold: 1024 * 1024 * 6 = 6,291,456 bytes.
        /// </summary>
        private static long BASE_SIZE = 1024 * 1024 * 6L;
        private static int WORKER_POLLINGTIME = 200;
        /// <summary>
        /// Starting level for every instance; with Info, Debug messages are dropped until
        /// LoggingLevel is lowered.
        /// </summary>
        private static LoggingLevel MIN_LOGGING_LEVEL = LoggingLevel.Info;

        private static object m_SyncRoot = new object();
        /// <summary>
        /// Volatile so the unlocked null check in Instance sees a fully constructed object.
        /// </summary>
        private static volatile DefaultLogger m_Instance;

         /// <summary>
         /// Static so that instances from Get and the singleton share it when they write to the
         /// same files.
         /// </summary>
         private static object createFileLock = new object();

        /// <summary>
        /// Pending items in arrival order; added by AddLog and drained by Worker_DoWork, both under
        /// m_Lock.
        /// </summary>
        private List<LogItem> m_LogFifo = new List<LogItem>();

        private BackgroundWorker m_Worker = new BackgroundWorker();

        private object m_Lock = new object();

        private string m_Directory;
        /// <summary>
        /// The setter normalizes the value: null or empty becomes BASE_DIR, backslashes become
        /// forward slashes, and a trailing slash is added so file names can be appended directly.
        /// For example, "D:\logs" becomes "D:/logs/".
        /// </summary>
        public string LogDirectory
        {
            set
            {
                m_Directory = value;

                if (m_Directory == null || m_Directory == string.Empty)
                {
                    m_Directory = BASE_DIR;
                }
                else
                {
                    m_Directory = value.Replace("\\", "/");
                }

                if (m_Directory[m_Directory.Length - 1] != '/')
                {
                    m_Directory += '/';
                }
            }
            get
            {
                return m_Directory;
            }
        }

        private long m_Size;
        /// <summary>
        /// Compared with the file's length before each write, so a file can grow by one line past
        /// this limit and is rolled over on the next write.
        /// </summary>
        public long LogSize
        {
            set
            {
                m_Size = value;
            }
            get
            {
                return m_Size;
            }
        }

        private LoggingLevel m_level = MIN_LOGGING_LEVEL;
        /// <summary>
        /// AddLog drops messages whose level is below this one, using the enum's declaration order.
        /// </summary>
        public LoggingLevel LoggingLevel
        {
            set
            {
                m_level = value;
            }
            get
            {
                return m_level;
            }
        }

        /// <summary>
        /// The directory and size are set before the banner lines are queued. The worker is started
        /// only after that, so the banner is the first output in Info.log. Exceptions during setup
        /// are discarded.
        /// </summary>
        private DefaultLogger(string directory,long logSize)
        {
            LogDirectory = directory;
            LogSize = logSize;
            try
            {
                AddLog(LoggingLevel.Info, "================================================================================");
                AddLog(LoggingLevel.Info, "========================= First log after restart ==============================");
                AddLog(LoggingLevel.Info, "================================================================================");

                m_Worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
                m_Worker.RunWorkerAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Double-checked locking means only the first caller pays for the lock.
        /// </summary>
        public static DefaultLogger Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new DefaultLogger(BASE_DIR,BASE_SIZE);
                        }
                    }
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Each call creates a new, uncached instance that starts its own endless worker.
        /// </summary>
        public static ILogger Get(string DirectoryPath)
        {
            return new DefaultLogger(DirectoryPath,BASE_SIZE);
        }

        public static ILogger Get(string DirectoryPath,long LogSize)
        {
            return new DefaultLogger(DirectoryPath, LogSize);
        }

        /// <summary>
        /// The timestamp is taken here at queue time, so written lines show when a message was
        /// logged and not when it was flushed.
        /// </summary>
        public void AddLog(LoggingLevel _Level, string _Msg)
        {
            try
            {
                if (_Level >= m_level)
                {
                    lock (m_Lock)
                    {
                        m_LogFifo.Add(new LogItem() { TimeStamp = DateTime.Now, Level = _Level, Msg = _Msg });
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Holding m_Lock for the whole drain blocks AddLog callers while files are written.
        /// WriteLog handles its own exceptions, so each item is removed even if its write fails.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(WORKER_POLLINGTIME);
                    if (m_LogFifo.Count > 0)
                    {
                        lock (m_Lock)
                        {
                            while (m_LogFifo.Count > 0)
                            {
                                WriteLog(m_LogFifo[0], m_Directory, m_Size);
                                m_LogFifo.RemoveAt(0);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void WriteLog(LogItem _Log, string directory, long MaxSize)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // For example, directory "D:/logs/" and level Warning give "D:/logs/Warning.log".
                string path = directory + _Log.Level.ToString() + ".log";

                FileInfo fi = new FileInfo(path);

                if (!fi.Exists)
                {
                    lock(createFileLock)
                    {
                        // Another instance may have created the file since fi.Exists was cached.
                        fi.Refresh();
                        if (!fi.Exists)
                        {
                            File.WriteAllText(fi.FullName, string.Empty);
                            fi.Refresh();
                        }
                    }
                }

                // Rollover deletes any previous ".old" file first, because File.Move does not
                // overwrite an existing destination.
                if (fi.Length > MaxSize)
                {
                    string destpath = directory + _Log.Level.ToString() + ".old";

                    try
                    {
                        File.Delete(destpath);
                    }
                    catch
                    {
                    }

                    try
                    {
                        File.Move(path, destpath);
                    }
                    catch(Exception)
                    {
                        try
                        {
                            File.Delete(destpath);
                        }
                        catch
                        {
                        }
                    }
                }
                // Append mode recreates the file after a rollover; the shared lock keeps two
                // instances from appending at the same offset.
                lock (createFileLock)
                using (TextWriter sw = new StreamWriter(path, true))
                {
                    // Line format is day/month/year, 24-hour time, four fractional-second digits
                    // after a colon, then " - " and the message.
                    sw.WriteLine(_Log.TimeStamp.ToString("dd/MM/yyyy HH:mm:ss:ffff") + " - " + _Log.Msg);
                    sw.Close();
                }

            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Snapshot of one queued message: its time, level and text.
        /// </summary>
        private class LogItem
        {
            public DateTime TimeStamp
            {
                set;
                get;
            }

            public LoggingLevel Level
            {
                get;
                set;
            }

            public string Msg
            {
                get;
                set;
            }
        }
    }
}
