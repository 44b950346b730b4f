/*
 * Decodes the 5-in-1 and barometer feature reports that the USB reader raises on its timer
 * threads, reading their big-endian fields, and raises newReport with one web bridge message per
 * reading. Both paths end in send, which holds reportLock. The pressure path also holds that lock
 * while it fills the one Pressure object shared by all readings; this does not deadlock because C#
 * locks are reentrant. A report shorter than its layout is dropped without a message.
 */
using System;
using usbSupport.usbFiles;
using WeatherCenterProtocolData;
using WebBridgeSimulator.WeatherSensors;

namespace WeatherReportProcessing
{
    /// <summary>
    /// Turns each reading of the weather center into a web bridge message and raises newReport
    /// with it. Reports go out one at a time, so the consumers' pipes never get two at once.
    /// </summary>
    public class weatherReportProcessor
    {
        /// <summary>
        /// These are the smallest reports that hold every field: the 5-in-1 rainfall word ends at
        /// byte 6, and the pressure TR word ends at byte 21.
        /// </summary>
        private const int FiveInOneSize = 7;
        private const int PressureSize = 22;

        private readonly object reportLock = new object();
        // Kept between readings, so a field that Pressure rejects keeps its previous value.
        private readonly Pressure pressure = new Pressure();

        public event Action<string> newReport;

        public weatherReportProcessor(belvonoUSB usb)
        {
            usb.fiveInOneRead += fiveInOneConsumer;
            usb.pressureRead += pressureConsumer;
        }

        private static UInt16 word(byte[] report, int offset)
        {
            // The high byte comes first: bytes 0x0E, 0x24 give 0x0E24, which is 3620.
            return (UInt16)((report[offset] << 8) | report[offset + 1]);
        }

        private static int rounded(double value)
        {
            // With away-from-zero rounding, 2.5 becomes 3, where Math.Round's default would give
            // 2.
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        private void fiveInOneConsumer(byte[] report)
        {
            if (report.Length < FiveInOneSize)
            {
                return;
            }
            // Bytes 0-1 hold wind speed, which is converted, scaled by KMToMiles and rounded.
            // Bytes 2-3 hold temperature, byte 4 humidity as it is, and bytes 5-6 rainfall, kept
            // as a decimal so a value like 0.43 survives.
            windspeed ws = new windspeed(rounded(ccalc.KMToMiles * ccalc.convertWS(word(report, 0))));
            temperature t = new temperature(rounded(ccalc.convertT(word(report, 2))));
            humidity h = new humidity(report[4]);
            rainfall rf = new rainfall((decimal)ccalc.convertRF(word(report, 5)));
            send("&mt=5inOne" + ws + t + h + rf);
        }

        private void pressureConsumer(byte[] report)
        {
            if (report.Length < PressureSize)
            {
                return;
            }
            lock (reportLock)
            {
                pressure.C1 = word(report, 0);
                pressure.C2 = word(report, 2);
                pressure.C3 = word(report, 4);
                pressure.C4 = word(report, 6);
                pressure.C5 = word(report, 8);
                pressure.C6 = word(report, 10);
                pressure.C7 = word(report, 12);
                pressure.A = report[14];
                pressure.B = report[15];
                pressure.C = report[16];
                pressure.D = report[17];
                pressure.PR = word(report, 18);
                pressure.TR = word(report, 20);
                send(pressure.ToString());
            }
        }

        private void send(string message)
        {
            lock (reportLock)
            {
                // Copying the delegate first means a consumer removed after the null check can't
                // leave a null to call.
                Action<string> consumers = newReport;
                if (consumers != null)
                {
                    consumers(message);
                }
            }
        }
    }
}
