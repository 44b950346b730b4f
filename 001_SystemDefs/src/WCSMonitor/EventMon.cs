/*
 * Writes service messages, from any thread, to the Windows Application event log with the
 * service's name as the source.
 */
using SystemDefs;
using System.Diagnostics;

namespace WCSMonitor
{
    /// <summary>
    /// Will log to the Windows even log the app log and will identify it as the WCS service
    /// </summary>
    public static class EventMon
    {
        static EventLog Elog;

        /// <summary>
        /// Runs once before first use; it registers the source under the Application log only if
        /// absent, and the single EventLog then writes every entry under that source.
        /// </summary>
        static EventMon()
        {
            if (!EventLog.SourceExists(WeatherCenterDefs.WeatherCenterServiceName))
            {
                EventLog.CreateEventSource(WeatherCenterDefs.WeatherCenterServiceName, "Application");
            }
            Elog = new EventLog("Application", ".", WeatherCenterDefs.WeatherCenterServiceName);
        }

        static object lockme = new object();

        public static void LogInfo(string entry)
        {
            // One shared lock lets only one entry at a time through Elog, which all three methods
            // use.
            lock (lockme)
            {
                Elog.WriteEntry(entry, EventLogEntryType.Information);
            }
        }

        public static void LogWarning(string entry)
        {
            lock (lockme)
            {
                Elog.WriteEntry(entry, EventLogEntryType.Warning);
            }
        }

        public static void LogError(string entry)
        {
            lock (lockme)
            {
                Elog.WriteEntry(entry, EventLogEntryType.Error);
            }
        }


    }

}
