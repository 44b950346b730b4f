/*
 * Writes service messages to the Windows Application event log under the service name as source,
 * and creates that source on first use if it is missing. Info, warning and error entries each take
 * the same lock, so calls from the pipe, USB and service threads do not interleave.
 */
using System;
using System.Diagnostics;
using SystemDefs;

namespace WCSMonitor
{
	public static class EventMon
	{
        private static EventLog Elog;
        private static Object lockme = new Object();

		/// <summary>
		/// Runs once before the first log call; creating an event source needs administrative
		/// rights, which the LocalSystem account has.
		/// </summary>
		static EventMon ()
		{
			if (!EventLog.SourceExists (WeatherCenterDefs.WeatherCenterServiceName)) 
			{
				EventLog.CreateEventSource (WeatherCenterDefs.WeatherCenterServiceName, "Application");
			}
			Elog = new EventLog ("Application", ".", WeatherCenterDefs.WeatherCenterServiceName);
		}

		public static void LogInfo (string entry)
		{
            lock (lockme)
            {
                Elog.WriteEntry(entry, EventLogEntryType.Information);
            }
		}

		public static void LogWarning (string entry)
		{
            lock (lockme)
            {
                Elog.WriteEntry(entry, EventLogEntryType.Warning);
            }
		}
		public static void LogError (string entry)
		{
            lock (lockme)
            {
                Elog.WriteEntry(entry, EventLogEntryType.Error);
            }
		}

		
	}
			
}
