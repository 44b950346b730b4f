// The app's side of the service's pipes, done with the SystemDefs library:
//   AppSide state [Mode1..Mode4]  loads or creates the app's state (AppStates.xml) and prints it
//   AppSide dump                  reads a data dump from the dump pipe and prints its groups
//   AppSide notify                waits for one notification on the third-party pipe
using System;
using System.IO.Pipes;
using SystemDefs;
using WeatherCenterApp.weatherStream;
using WeatherCenterProtocolData;

namespace AppSide
{
    static class Program
    {
        static int Main(string[] args)
        {
            // An empty job matches none of the three names below and falls through to the usage
            // message, which returns 1.
            string job = (args.Length > 0) ? args[0] : "";
            if ("state" == job)
            {
                WeatherCenterDefs.WeatherCenterModes mode = WeatherCenterDefs.WeatherCenterModes.Mode2;
                if (args.Length > 1)
                {
                    // Parsing ignores case, so mode3 works too; an unknown name throws
                    // ArgumentException, which nothing here catches.
                    mode = (WeatherCenterDefs.WeatherCenterModes)Enum.Parse(typeof(WeatherCenterDefs.WeatherCenterModes), args[1], true);
                }
                // The library tests show that a readable AppStates.xml keeps its saved mode over
                // the one passed here, and that a missing or unreadable file is made anew from the
                // mode passed.
                WeatherServiceState state = new WeatherServiceState(mode);
                Console.WriteLine("mode {0}, device {1}, MAC '{2}', third party {3}, web portal {4}, metric {5}, mph {6}, kph {7}, knots {8}",
                    state.commandedMode, state.commandedDevice, state.MacAddress, state.sendThirdParty,
                    state.sendWebPortal, state.useMetric, state.mph, state.kph, state.knots);
                return 0;
            }
            if ("dump" == job)
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", WeatherCenterDefs.WeatherCenterApplicationDataDumpPipe, PipeDirection.InOut))
                {
                    // Connect is called without a timeout, so it blocks until the service's end of
                    // the dump pipe is there.
                    pipe.Connect();
                    WeatherCenterDataDump dump = WeatherCenterDataDump.readStream(pipe);
                    // Done stays false when the stream ends before the whole dump has been read,
                    // and the program then returns 1.
                    if (!dump.Done)
                    {
                        Console.Error.WriteLine("the data dump was cut short");
                        return 1;
                    }
                    // Slot 0 of dts holds no group, so the loop starts at maxMinDay, which is
                    // group 1.
                    for (int group = (int)WCProtocolDataGroups.maxMinDay; group < WeatherCenterDataDump.DATA_GROUPS_PER_DUMP; ++group)
                    {
                        // A group that never arrived reads GroupNumber 0 here.
                        Console.WriteLine("group {0}: {1} bytes", dump.dts[group].GroupNumber, dump.dts[group].count);
                    }
                }
                return 0;
            }
            if ("notify" == job)
            {
                // streaming blocks until one message is written on the pipe, so notified is
                // printed only after that.
                new applicationNotifyStream(WeatherCenterDefs.WeatherCenterThirdPartyPipe).streaming();
                Console.WriteLine("notified");
                return 0;
            }
            Console.Error.WriteLine("usage: AppSide state [Mode1|Mode2|Mode3|Mode4] | dump | notify");
            return 1;
        }
    }
}
