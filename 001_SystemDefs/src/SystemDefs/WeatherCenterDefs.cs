/*
 * Names and numbers that the service and the programs talking to it must share: service command
 * codes, device and mode choices, the names of the pipes each side opens, and USB identifiers.
 */
namespace SystemDefs
{
    public class WeatherCenterDefs
    {
        /// <summary>
        /// Only the first member is set, so the rest count up from it: AppClosing is 129, SetMac is
        /// 137 and Mode4 is 142.
        /// </summary>
        public enum WeatherCenterServiceCommands
        {
            AppOpen = 128,
            AppClosing,
            UseWeatherCenter,
            UseUSBWebBridge,
            EnableThirdPartyStreaming,
            DisableThirdPartyStreaming,
            EnableWebPortalStreaming,
            DisableWebPortalStreaming,
            Register,
            SetMac,
            ReadDataDump,
            Mode1,
            Mode2,
            Mode3,
            Mode4
        };

        public enum USBDevice { None, WeatherCenter, USBWebBridge, both };
        /// <summary>
        /// These count from 0, so Mode1 here is 0 while the Mode1 command above is 139; a mode and
        /// its matching command differ by 139.
        /// </summary>
        public enum WeatherCenterModes { Mode1, Mode2, Mode3, Mode4 };

        public WeatherCenterDefs()
        {
        }

        public static string WeatherCenterServiceName = "BelvonoWeatherCenterService";
        public static string WeatherCenterThirdPartyPipe = "BelvonoWeatherService3PartyPipe";
        public static string WeatherCenterApplicationPipe = "BelvonoWeatherServiceAppPipe";
        public static string WeatherCenterApplicationDataDumpPipe = "BelvonoWeatherServiceAppDataDumpPipe";
        public static string WeatherCenterApplicationMacAddressPipe = "BelvonoWeatherServiceMacAddressPipe";
        public static string WeatherPortalURL = "weatherportal.example";
        public static string weatherPortalReportURL = "http://www.weatherportal.example/messages/";
        public static int BelvonoVendorId = 9408;
        public static int USBWebBridgeProductID = 2;
        public static int WeatherCenterProductID = 3;

    }
}
