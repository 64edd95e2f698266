/*
 * Provides a process-wide entry point that forwards log calls to a logger supplied through
 * Initialize. When no logger has been set, it uses the shared DefaultLogger.Instance instead.
 * Initialize can be called again at any time to replace the logger.
 */
using System;

namespace TORBETOR.Logging
{
  
    public class LoggingManager
    {
        private static object m_SyncRoot = new object();
        private static volatile LoggingManager m_Instance;
        private ILogger m_Logger;

        public static LoggingManager Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new LoggingManager();
                        }
                    }
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Passing null makes later AddLog calls fall back to DefaultLogger.Instance.
        /// </summary>
        public void Initialize(ILogger _Loger)
        {
            try
            {
                m_Logger = _Loger;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// m_Logger is read on every call, so each message goes to whichever logger was set most
        /// recently.
        /// </summary>
        public void AddLog(LoggingLevel _Level,string _Msg)
        {
            try
            {
                if (m_Logger != null)
                {
                    m_Logger.AddLog(_Level, _Msg);
                }
                else
                {
                    DefaultLogger.Instance.AddLog(_Level, _Msg);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
