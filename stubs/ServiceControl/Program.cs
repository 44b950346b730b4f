// Stand-in for the Windows service control manager, which this machine lacks: mono-service runs
// OnStart and OnStop but has no custom commands. This console program creates the service, calls
// OnStart, hands each line of its input (a WeatherCenterServiceCommands name or number) to
// OnCustomCommand, and calls OnStop at the end of its input. It prints a line after each step.
using System;
using Belvono;
using SystemDefs;

namespace ServiceControl
{
    public class ControlledService : BelvonoWeatherService
    {
        public void Start()
        {
            OnStart(new string[0]);
        }

        public void Command(int command)
        {
            OnCustomCommand(command);
        }

        public void Stop()
        {
            OnStop();
        }
    }

    static class Program
    {
        static void Main()
        {
            ControlledService service = new ControlledService();
            service.Start();
            Console.WriteLine("started");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                WeatherCenterDefs.WeatherCenterServiceCommands command;
                if (!Enum.TryParse(line.Trim(), true, out command))
                {
                    Console.WriteLine("unknown command: " + line);
                    continue;
                }
                service.Command((int)command);
                Console.WriteLine("done " + command);
            }
            service.Stop();
            Console.WriteLine("stopped");
        }
    }
}
