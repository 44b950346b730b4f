using System;
using System.Threading;
using SystemDefs;
using WCSMonitor;
using WeatherCenterProtocolData;
using WindowsHid;

namespace usbSupport.usbFiles
{
    /// <summary>
    /// The weather center on USB. The 5-in-1 sensor (feature report 1) and the barometer (report 2)
    /// are read on timers and handed to the listeners; the data dump (report 3) is read on demand.
    /// </summary>
    public class belvonoUSB
    {
        public const int ReadPeriodMilliseconds = 10000;
        private const int FiveInOneReport = 1;
        private const int PressureReport = 2;
        private const int DataDumpReport = 3;

        private HidDevice device;
        private Timer fiveInOneTimer;
        private Timer pressureTimer;

        public event Action<byte[]> fiveInOneRead;
        public event Action<byte[]> pressureRead;

        public void FindTheHid()
        {
            device = HidDevice.Open(WeatherCenterDefs.BelvonoVendorId, WeatherCenterDefs.WeatherCenterProductID);
            if (device == null)
            {
                EventMon.LogWarning("No weather center found on USB");
            }
        }

        public void startReading5inOne()
        {
            stopReading5inOne();
            fiveInOneTimer = startReading(FiveInOneReport);
        }

        public void stopReading5inOne()
        {
            stopReading(ref fiveInOneTimer);
        }

        public void startReadingPressure()
        {
            stopReadingPressure();
            pressureTimer = startReading(PressureReport);
        }

        public void stopReadingPressure()
        {
            stopReading(ref pressureTimer);
        }

        /// <summary>
        /// Feeds report 3 to wcdd chunk by chunk until it is done (1), finds no preamble (2), or
        /// the device has nothing more.
        /// </summary>
        public void readData(WeatherCenterDataDump wcdd)
        {
            int result = 0;
            while ((device != null) && (0 == result))
            {
                byte[] chunk = device.GetFeatureReport(DataDumpReport);
                if (0 == chunk.Length)
                {
                    break;
                }
                result = wcdd.update(chunk);
            }
        }

        private Timer startReading(int reportId)
        {
            if (device == null)
            {
                return null;
            }
            // The first read is at once, then one each period.
            return new Timer(read, reportId, 0, ReadPeriodMilliseconds);
        }

        private static void stopReading(ref Timer timer)
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        private void read(object reportId)
        {
            byte[] report = device.GetFeatureReport((int)reportId);
            Action<byte[]> listeners = (FiveInOneReport == (int)reportId) ? fiveInOneRead : pressureRead;
            if ((report.Length > 0) && (listeners != null))
            {
                listeners(report);
            }
        }
    }
}
