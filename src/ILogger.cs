/*
 * Declares the logging contract and the ordered severity levels used for filtering.
 */
using System;

namespace TORBETOR.Logging
{
    public interface ILogger
    {
        void AddLog(LoggingLevel _Level,string _Msg);
    }

    public enum LoggingLevel
    {
        None ,
        Debug,
        Info,
        Warning,
        Error,
        Exception,
        Critical
    }
}
