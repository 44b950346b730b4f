using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using usbSupport.usbFiles;
using WeatherReportProcessing;
using WebBridgeSimulator.WeatherSensors;
using WebPortal;
using WebPortalInterface;
using Xunit;

namespace service_rev2.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// The device stand-in's readers joined to the report processor, as OnStart joins them.
        /// </summary>
        private static BlockingCollection<string> Reports(out belvonoUSB usb)
        {
            Environment.SetEnvironmentVariable("BELVONO_HID", Path.Combine(ServiceRun.Bin, "device"));
            usb = new belvonoUSB();
            usb.FindTheHid();
            BlockingCollection<string> reports = new BlockingCollection<string>();
            // The processor is not kept in a variable; usb's events keep it reachable.
            new weatherReportProcessor(usb).newReport += reports.Add;
            return reports;
        }

        [Fact]
        public void ReadingsBecomeWebBridgeMessages()
        {
            belvonoUSB usb;
            BlockingCollection<string> reports = Reports(out usb);
            // The timer's first read happens at once, so the message comes without waiting a
            // period.
            usb.startReading5inOne();
            Assert.Equal("&mt=5inOne&windspeed=6&temperature=72&humidity=45&rainfall=0.43", ServiceRun.Within(Task.Run(() => reports.Take())));
            // Stopping the 5-in-1 timer keeps its later readings out of the collection that the
            // pressure Take draws from.
            usb.stopReading5inOne();
            usb.startReadingPressure();
            Assert.Equal("&mt=pressure&C1=BCE5&C2=0E24&C3=0292&C4=0F92&C5=4AA4&C6=35F0&C7=0A00&A=3E&B=3E&C=0F&D=08&PR=B1DB&TR=03E8",
                ServiceRun.Within(Task.Run(() => reports.Take())));
            usb.stopReadingPressure();
        }

        [Fact]
        public void OutOfRangePressureFieldKeepsItsPreviousValue()
        {
            belvonoUSB usb;
            BlockingCollection<string> reports = Reports(out usb);
            usb.startReadingPressure();
            ServiceRun.Within(Task.Run(() => reports.Take()));
            // The second reading has the example dataset's C7 = A41 and A = 54, both out of range.
            usb.startReadingPressure();
            string second = ServiceRun.Within(Task.Run(() => reports.Take()));
            usb.stopReadingPressure();
            // C7 and A still hold the first reading's values, 0A00 and 3E.
            Assert.Contains("&C7=0A00&A=3E&", second);
        }

        [Fact]
        public void PressureMathFollowsItsFormulas()
        {
            Pressure p = new Pressure();
            p.C1 = 1000; p.C2 = 100; p.C3 = 512; p.C4 = 2048; p.C5 = 4096; p.C7 = 2400;
            p.A = 32; p.C = 5; p.TR = 5376; p.PR = 23552;
            PressureMath math = new PressureMath(p);
            math.DUT = 0; math.OFF = 0; math.SENS = 0; math.X = 0; math.Pvalue = 0;
            // d = 1280, dT = 10: DUT = 1280 - 100 * 32 / 2^5; OFF = (100 + 1024 * 1180 / 2^14) * 4;
            // SENS = 1000 + 512 * 1180 / 2^10; X = 1590 * 2^14 / 2^14 - 695; P = 895 * 10 / 32 + 2400.
            Assert.Equal(1180f, math.DUT);
            Assert.Equal(695f, math.OFF);
            Assert.Equal(1590f, math.SENS);
            Assert.Equal(895f, math.X);
            // 895 * 10 / 32 is 279.6875, so P keeps its fraction.
            Assert.Equal(2679.6875f, math.Pvalue);
        }

        [Fact]
        public void PortalGetsReportsOnlyWhileEnabledAndRegisterAlways()
        {
            // Port 0 lets the system choose a free port, which is then read back through Port.
            PortalListener portal = new PortalListener(0);
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // Every web request in the process now goes to the listener. The listener gets the
            // portal's absolute URL and reduces it to path and query.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + portal.Port);
            try
            {
                webPortalReporter reporter = new webPortalReporter(SystemDefs.WeatherCenterDefs.weatherPortalReportURL);
                webPortalReporter.mac = "AB-CD";
                webPortalReporter.enabled = false;
                // With reports disabled, reportConsumer sends nothing, so the first request the
                // listener accepts is the register.
                Task<string> first = Task.Run(() => portal.Receive());
                reporter.reportConsumer("&mt=5inOne&windspeed=1");
                reporter.Register();
                Assert.Equal("/messages/?id=AB-CD&mt=register", ServiceRun.Within(first));

                webPortalReporter.enabled = true;
                Task<string> next = Task.Run(() => portal.Receive());
                reporter.reportConsumer("&mt=5inOne&windspeed=1");
                Assert.Equal("/messages/?id=AB-CD&mt=5inOne&windspeed=1", ServiceRun.Within(next));
            }
            finally
            {
                // enabled is static and the default proxy is process-wide, so both are put back
                // for the other tests.
                webPortalReporter.enabled = false;
                WebRequest.DefaultWebProxy = proxy;
            }
        }
    }
}
