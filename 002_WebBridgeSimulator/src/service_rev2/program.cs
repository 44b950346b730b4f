/*
 * Hands one BelvonoWeatherService to ServiceBase.Run, which blocks and sends it the service
 * manager's start, stop and custom commands until the service stops.
 */
namespace service_rev2
{
    using System.ServiceProcess;
    using Belvono;
    using usbSupport.usbFiles;
    using WeatherReportProcessing;
    using WebPortalInterface;
    using ThirdPartyPipe;
    using ApplicationReporter;

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new BelvonoWeatherService() 
			};

            ServiceBase.Run(ServicesToRun);
        }


    }
}
