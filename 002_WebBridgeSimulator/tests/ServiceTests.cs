/*
 * Runs the service executable as a child process and drives it through standard input, where each
 * command must be echoed back as "done <command>" before the next is sent. Meanwhile the tests act
 * as clients of the service's named pipes and as its web portal. ServiceRun owns the process: its
 * constructor waits for "started", and Dispose closes standard input, then kills the process if it
 * has not exited within 20 seconds. Every blocking read goes through Within, so a stuck pipe or
 * process fails the test rather than hanging it. All tests share one state file, which is deleted
 * before each test, and the tests run one at a time because they also share pipe names.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SystemDefs;
using WeatherCenterProtocolData;
using WebPortal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace service_rev2.Tests
{
    /// <summary>
    /// The service in its own process, driven by the service control manager's stand-in; the test
    /// plays the app's side of each pipe.
    /// </summary>
    sealed class ServiceRun : IDisposable
    {
        /// <summary>
        /// The service executable, the state file and the device directory are all expected in the
        /// test output directory.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The service writes this file, and SavedState reads it back so tests can check what was
        /// persisted.
        /// </summary>
        public static readonly string StateFile = Path.Combine(Bin, "ServiceStates.xml");
        private readonly Process process;

        public ServiceRun(bool withDevice = true, int portalPort = 0)
        {
            // The path is quoted so that a path containing spaces stays one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "ServiceControl.exe") + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            // Both variables are removed from the inherited environment first, so the process gets
            // a device or a proxy only when the constructor's arguments ask for one.
            start.Environment.Remove("BELVONO_HID");
            start.Environment.Remove("http_proxy");
            if (withDevice)
            {
                start.Environment["BELVONO_HID"] = Path.Combine(Bin, "device");
            }
            if (portalPort != 0)
            {
                start.Environment["http_proxy"] = "http://127.0.0.1:" + portalPort;
            }
            process = Process.Start(start);
            // Blocks until the process writes its first line; any text other than "started" fails
            // the assertion.
            Expect("started");
        }

        public void Command(string command)
        {
            process.StandardInput.WriteLine(command);
            // Waiting for the echo makes commands synchronous: when Command returns, the service
            // has handled the command, so a following check of the state file or pipes sees its
            // effect.
            Expect("done " + command);
        }

        private void Expect(string line)
        {
            // ReadLine runs on a task so that Within can put a time limit on it; after a timeout
            // the read is left pending.
            Assert.Equal(line, Within(Task.Run(() => process.StandardOutput.ReadLine())));
        }

        public static T Within<T>(Task<T> task)
        {
            // Wait returns false after 20 seconds; if the task faulted, Wait throws an
            // AggregateException, which the no-device test relies on.
            Assert.True(task.Wait(20000), "timed out");
            return task.Result;
        }

        public void Dispose()
        {
            // Closing standard input tells the service to stop, and it has 20 seconds before a
            // forced kill.
            process.StandardInput.Close();
            if (!process.WaitForExit(20000))
            {
                process.Kill();
            }
        }
    }

    public class ServiceTests
    {
        private const string Mac = "00-11-22-33-44-55";

        public ServiceTests()
        {
            // File.Delete does nothing when the file is missing, so every test starts with no
            // saved state.
            File.Delete(ServiceRun.StateFile);
        }

        private static string ReadThirdParty(int timeout)
        {
            return ServiceRun.Within(Task.Run(() =>
            {
                // Each call opens a fresh inbound connection and reads one string, so it returns
                // exactly one report per connection.
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", WeatherCenterDefs.WeatherCenterThirdPartyPipe, PipeDirection.In))
                {
                    // Connect throws TimeoutException if no server pipe appears in time, and
                    // Within then surfaces it wrapped in an AggregateException.
                    client.Connect(timeout);
                    return new StreamString(client).ReadString();
                }
            }));
        }

        /// <summary>
        /// Two reports, sorted, since the 5-in-1 and pressure readers race.
        /// </summary>
        private static string[] TwoReports(Func<string> read)
        {
            // The ordinal sort puts "&mt=5inOne" before "&mt=pressure" because '5' sorts below
            // 'p', so index 0 and index 1 are fixed whatever order the reports arrive in; the same
            // holds when both carry the same "/messages/?id=" prefix.
            string[] reports = { ServiceRun.Within(Task.Run(read)), ServiceRun.Within(Task.Run(read)) };
            Array.Sort(reports, StringComparer.Ordinal);
            return reports;
        }

        private static WeatherServiceState SavedState()
        {
            return WeatherServiceState.DeSerialize(ServiceRun.StateFile);
        }

        [Fact]
        public void ThirdPartyClientsGetEachReport()
        {
            using (ServiceRun run = new ServiceRun())
            {
                // Streaming is enabled before the mode change, so the first readings already go to
                // third parties.
                run.Command("EnableThirdPartyStreaming");
                run.Command("Mode3");
                string[] reports = TwoReports(() => ReadThirdParty(10000));
                Assert.Equal("&mt=5inOne&windspeed=6&temperature=72&humidity=45&rainfall=0.43", reports[0]);
                Assert.StartsWith("&mt=pressure&C1=BCE5", reports[1]);
            }
        }

        [Fact]
        public void StateIsRestoredAfterRestart()
        {
            using (ServiceRun run = new ServiceRun())
            {
                run.Command("UseUSBWebBridge");
                run.Command("EnableThirdPartyStreaming");
                run.Command("Mode3");
            }
            // The restored mode starts the readers and the restored flag streams to third parties.
            using (ServiceRun run = new ServiceRun())
            {
                // No command is sent in this run, so only restored state can produce a report
                // here.
                Assert.StartsWith("&mt=", ReadThirdParty(10000));
            }
            // The file is read after the second run is disposed, and it still holds the values set
            // in the first run.
            WeatherServiceState saved = SavedState();
            Assert.Equal(WeatherCenterDefs.WeatherCenterModes.Mode3, saved.commandedMode);
            Assert.Equal(WeatherCenterDefs.USBDevice.USBWebBridge, saved.commandedDevice);
            Assert.True(saved.sendThirdParty);
        }

        [Fact]
        public void AStateFileThatCantBeReadIsMadeAnewAtStart()
        {
            // Content that is not XML, which the service must replace rather than fail on; the
            // Mode3 command then has to be persisted to a new file.
            File.WriteAllText(ServiceRun.StateFile, "not xml");
            using (ServiceRun run = new ServiceRun())
            {
                run.Command("Mode3");
            }
            Assert.Equal(WeatherCenterDefs.WeatherCenterModes.Mode3, SavedState().commandedMode);
        }

        [Fact]
        public void AppGetsEveryReportAfterAppOpen()
        {
            using (ServiceRun run = new ServiceRun())
            using (NamedPipeClientStream app = new NamedPipeClientStream(".", WeatherCenterDefs.WeatherCenterApplicationPipe, PipeDirection.In))
            {
                // The client connects before AppOpen is sent, so the application pipe must already
                // be served before that command.
                app.Connect(10000);
                run.Command("AppOpen");
                run.Command("Mode3");
                // Readings made before the app's subscription are not delivered, so the first may be missed.
                BinaryReader reader = new BinaryReader(app);
                string fiveInOne = null, pressure = null;
                // Loops until one report of each kind has arrived; a further report of the same
                // kind just overwrites the earlier one.
                while (fiveInOne == null || pressure == null)
                {
                    string report = ServiceRun.Within(Task.Run(() => reader.ReadString()));
                    if (report.StartsWith("&mt=5inOne", StringComparison.Ordinal))
                    {
                        fiveInOne = report;
                    }
                    else
                    {
                        pressure = report;
                    }
                }
                Assert.StartsWith("&mt=5inOne&windspeed=", fiveInOne);
                Assert.StartsWith("&mt=pressure&C1=BCE5", pressure);
            }
        }

        [Fact]
        public void ReadDataDumpServesTheDeviceDumpInMode1()
        {
            using (ServiceRun run = new ServiceRun())
            {
                run.Command("Mode1");
                // The client task starts before ReadDataDump is sent and waits up to 20 seconds
                // for the dump pipe's server.
                Task<WeatherCenterDataDump> app = Task.Run(() =>
                {
                    NamedPipeClientStream client = new NamedPipeClientStream(".", WeatherCenterDefs.WeatherCenterApplicationDataDumpPipe, PipeDirection.InOut);
                    client.Connect(20000);
                    return WeatherCenterDataDump.readStream(client);
                });
                run.Command("ReadDataDump");
                WeatherCenterDataDump dump = ServiceRun.Within(app);
                // Group 5 starts after a 0x55 data byte and ends in the next chunk.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, dump.dts.Skip(1).Select(g => (int)g.GroupNumber));
                Assert.Equal(new[] { 8, 8, 8, 32, 24, 0 }, dump.dts.Skip(1).Select(g => g.count));
                // dts[5] is group 5, whose count is 24, so data[23] is its last byte, the one that
                // falls in the following chunk.
                Assert.Equal(0x78, dump.dts[5].data[23]);
            }
        }

        [Fact]
        public void PortalGetsReadingsOnceEnabledInMode3AndModesStartAndStopTheReaders()
        {
            PortalListener portal = new PortalListener(0);
            BlockingCollection<string> received = new BlockingCollection<string>();
            // A background thread, so it cannot keep the test host alive; it feeds each portal
            // request into a blocking collection so the test can wait on it with time limits.
            new Thread(() => { while (true) received.Add(portal.Receive()); }) { IsBackground = true }.Start();
            // Plays the app's part by serving the MAC address; this task completes only once a
            // client has connected and the string has been written.
            Task macServer = Task.Run(() =>
            {
                using (NamedPipeServerStream server = new NamedPipeServerStream(WeatherCenterDefs.WeatherCenterApplicationMacAddressPipe, PipeDirection.Out))
                {
                    server.WaitForConnection();
                    new BinaryWriter(server).Write(Mac);
                }
            });
            using (ServiceRun run = new ServiceRun(true, portal.Port))
            {
                run.Command("EnableWebPortalStreaming");
                // The first enable, sent before any mode, has not asked for the MAC address and
                // has not set the flag.
                Assert.False(macServer.IsCompleted);
                Assert.False(SavedState().sendWebPortal);

                // Mode3 starts the readers; its readings, taken here by a third party, pass a disabled portal.
                run.Command("EnableThirdPartyStreaming");
                run.Command("Mode3");
                // Each call takes one report, showing the readers run while the portal is still
                // disabled.
                ReadThirdParty(10000);
                ReadThirdParty(10000);
                run.Command("EnableWebPortalStreaming");
                // The second enable, after Mode3, must connect to the MAC pipe within 5 seconds.
                Assert.True(macServer.Wait(5000));
                Assert.Equal(Mac, SavedState().MacAddress);
                Assert.True(SavedState().sendWebPortal);

                run.Command("Register");
                Assert.Equal("/messages/?id=" + Mac + "&mt=register", ServiceRun.Within(Task.Run(() => received.Take())));

                // Mode1 stops the readers: a period passes with no reading, though the device has more.
                run.Command("Mode1");
                string late;
                // Waits one read period plus 1.5 seconds, and passes any request that arrives as
                // the failure message.
                Assert.False(received.TryTake(out late, usbSupport.usbFiles.belvonoUSB.ReadPeriodMilliseconds + 1500), late);

                run.Command("Mode4");
                // The values here differ from the first test's (7 and 73 against 6 and 72),
                // showing the device supplies its next reading after the restart.
                string[] readings = TwoReports(received.Take);
                Assert.Equal("/messages/?id=" + Mac + "&mt=5inOne&windspeed=7&temperature=73&humidity=46&rainfall=0.45", readings[0]);
                Assert.StartsWith("/messages/?id=" + Mac + "&mt=pressure&C1=BCE5", readings[1]);
            }
        }

        [Fact]
        public void WithNoDeviceTheServiceRunsAndReportsNothing()
        {
            using (ServiceRun run = new ServiceRun(false))
            {
                run.Command("EnableThirdPartyStreaming");
                run.Command("Mode3");
                // With no device, nothing serves the third-party pipe within 1.5 seconds, so
                // Connect's TimeoutException arrives wrapped by Within's Wait.
                AggregateException e = Assert.Throws<AggregateException>(() => ReadThirdParty(1500));
                Assert.IsType<TimeoutException>(e.InnerException);
            }
        }
    }
}
