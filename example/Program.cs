/*
 * Writes one message at each of four levels through a logger bound to the example-logs folder and
 * one through LoggingManager, then sleeps so the background writer can catch up. It finishes by
 * printing the name and text of every file in both example-logs and the default logger's folder.
 */
using System;
using System.IO;
using System.Threading;
using TORBETOR.Logging;

class Program
{
    static void Main()
    {
        ILogger logger = DefaultLogger.Get("example-logs");
        logger.AddLog(LoggingLevel.Debug, "not written: below the default level Info");
        logger.AddLog(LoggingLevel.Info, "control library started");
        logger.AddLog(LoggingLevel.Warning, "theme file missing, using the default theme");
        logger.AddLog(LoggingLevel.Error, "could not load the layout");

        LoggingManager.Instance.AddLog(LoggingLevel.Warning, "through LoggingManager");

        // The background writer writes every 200 ms and has no flush.
        Thread.Sleep(1000);

        // The LoggingManager line lands in DefaultLogger.Instance's folder because no logger was
        // ever given to Initialize, so that folder is listed too.
        foreach (string folder in new[] { "example-logs", DefaultLogger.Instance.LogDirectory })
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                Console.WriteLine("== " + file);
                Console.Write(File.ReadAllText(file));
            }
        }
    }
}
