/*
 * Runs the weather center as a Windows service that reads the USB device and fans out each report
 * to the web portal, a third-party pipe and the desktop app. OnStart restores the saved
 * WeatherServiceState, builds the USB reader and the report processor, and subscribes the three
 * reporters to the processor's newReport event. It then starts or stops USB reading to match the
 * saved mode. OnCustomCommand handles the control codes the app sends through the service manager,
 * and most cases change myState and persist it at once. OnStop halts reading and saves the state
 * for the next start.
 */
namespace Belvono
{
	using System;
	using System.IO;
	using System.IO.Pipes;
	using System.ServiceProcess;
	using System.ComponentModel;
    using System.Runtime.InteropServices;


	using usbSupport.usbFiles;
	using WeatherReportProcessing;
	using WebPortalInterface;
	using ThirdPartyPipe;
	using ApplicationReporter;
	using WCSMonitor;
    using WeatherCenterProtocolData;

	using SystemDefs;

	public class BelvonoWeatherService: ServiceBase
	{
        /// <summary>
        /// These codes are the WeatherCenterServiceCommands; the SCM only passes custom commands
        /// in the range 128 to 255.
        /// </summary>
        private const int SPECIAL_MODE1 = (int)WeatherCenterDefs.WeatherCenterServiceCommands.Mode1;
        private const int SPECIAL_MODE2 = (int)WeatherCenterDefs.WeatherCenterServiceCommands.Mode2;
        private const int SPECIAL_MODE3 = (int)WeatherCenterDefs.WeatherCenterServiceCommands.Mode3;
        private const int SPECIAL_MODE4 = (int)WeatherCenterDefs.WeatherCenterServiceCommands.Mode4;
        private const int SPECIAL_READ_DUMP = (int)WeatherCenterDefs.WeatherCenterServiceCommands.ReadDataDump;
        private const int SPECIAL_SET_MAC = (int)WeatherCenterDefs.WeatherCenterServiceCommands.SetMac;
        private const int SPECIAL_REGISTER = (int)WeatherCenterDefs.WeatherCenterServiceCommands.Register;
        private const int SPECIAL_WEBPORTAL_DISABLE = (int)WeatherCenterDefs.WeatherCenterServiceCommands.DisableWebPortalStreaming;
        private const int SPECIAL_WEBPORTAL_ENABLE = (int)WeatherCenterDefs.WeatherCenterServiceCommands.EnableWebPortalStreaming;
        private const int SPECIAL_THIRDPARTY_DISABLE = (int)WeatherCenterDefs.WeatherCenterServiceCommands.DisableThirdPartyStreaming;
        private const int SPECIAL_THIRDPARTY_ENABLE = (int)WeatherCenterDefs.WeatherCenterServiceCommands.EnableThirdPartyStreaming;
        private const int SPECIAL_USE_USBWEBBRIDGE = (int)WeatherCenterDefs.WeatherCenterServiceCommands.UseUSBWebBridge;
        private const int SPECIAL_USE_WEATHERCENTER = (int)WeatherCenterDefs.WeatherCenterServiceCommands.UseWeatherCenter;
        private const int SPECIAL_APPCLOSING = (int)WeatherCenterDefs.WeatherCenterServiceCommands.AppClosing;
        private const int SPECIAL_APPOPEN = (int)WeatherCenterDefs.WeatherCenterServiceCommands.AppOpen;


        /// <summary>
        /// The mode, device, MAC address and streaming flags that survive restarts; every
        /// state-changing command calls Serialize right after the change.
        /// </summary>
        public SystemDefs.WeatherServiceState myState = new SystemDefs.WeatherServiceState();
		protected usbSupport.usbFiles.belvonoUSB usb;
		protected ThirdPartyReporter tp;
		protected ApplicationReporter AppReporter;
		protected weatherReportProcessor reportProcessor;
		protected webPortalReporter portalReporter;

		private IContainer components;

		public BelvonoWeatherService ()
		{
			InitializeComponent ();
		}



		/// <summary>
		/// Custom commands arrive one at a time on the service manager's handler thread. A code
		/// with no case here, such as SetMac, does nothing.
		/// </summary>
		protected override void OnCustomCommand (int command)
		{
			base.OnCustomCommand (command);


            switch (command)
			{
                case SPECIAL_APPOPEN:
                {
                    // The app has opened and is listening, so reports may now be written to its
                    // pipe.
                    AppReporter.EnableApplicationStreaming = true;
                    break;
                }
                case SPECIAL_APPCLOSING:
                {
                    AppReporter.EnableApplicationStreaming = false;
                    break;
                }
                case SPECIAL_REGISTER :
                {
                    portalReporter.Register();
                    break;
                }
                case SPECIAL_WEBPORTAL_DISABLE:
                {
                    // enabled and mac are set through the webPortalReporter type, not the
                    // portalReporter instance, so the setting is shared by the type.
                    myState.sendWebPortal = false;
                    webPortalReporter.enabled = false;
                    WeatherServiceState.Serialize(myState);
                    break;

                }
                case SPECIAL_WEBPORTAL_ENABLE:
                {
                    // Enabling the portal is only honoured in Mode3 or Mode4; in other modes the
                    // command changes nothing and is not saved.
                    if ((WeatherCenterDefs.WeatherCenterModes.Mode3 == myState.commandedMode) ||
                    (WeatherCenterDefs.WeatherCenterModes.Mode4 == myState.commandedMode))
                    {
                        using (NamedPipeClientStream clientStream =
                            new NamedPipeClientStream(
                                ".",
                               WeatherCenterDefs.WeatherCenterApplicationMacAddressPipe,
                                PipeDirection.In,
                                PipeOptions.None))
                        {
                            // Connect has no timeout, so this command waits until the app creates
                            // the MAC address pipe server.
                            clientStream.Connect();
                            using (BinaryReader br =
                                            new BinaryReader(
                                            clientStream))
                            {
                                // Expects a BinaryWriter-style length-prefixed string; an empty
                                // string is stored as it is.
                                myState.MacAddress = br.ReadString();
                                myState.sendWebPortal = true;
                                webPortalReporter.mac = myState.MacAddress;
                                webPortalReporter.enabled = true;
                                WeatherServiceState.Serialize(myState);
                            }
                        }
              }

                break;

                }
                case SPECIAL_THIRDPARTY_DISABLE:
                {
                    myState.sendThirdParty = false;
                    // The saved flag and the live reporter are set together, so they stay in step.
                    tp.EnableThirdPartyStreaming = myState.sendThirdParty;
                    WeatherServiceState.Serialize(myState);
                    break;
                }
                case SPECIAL_THIRDPARTY_ENABLE :
                {
                    myState.sendThirdParty = true;
                    tp.EnableThirdPartyStreaming = myState.sendThirdParty;
                    WeatherServiceState.Serialize(myState);
                    break;
                }
                case SPECIAL_MODE1:
                {
                    // Mode1 and Mode2 both stop the 5-in-one and pressure readings and differ only
                    // in the saved mode.
                    usb.stopReading5inOne();
                    usb.stopReadingPressure();
                    myState.commandedMode = WeatherCenterDefs.WeatherCenterModes.Mode1;
                    WeatherServiceState.Serialize(myState);
                    break;
                }
                case SPECIAL_MODE2:
                {
                    myState.commandedMode = WeatherCenterDefs.WeatherCenterModes.Mode2;
                    usb.stopReading5inOne();
                    usb.stopReadingPressure();
                    WeatherServiceState.Serialize(myState);
                    break;
                }
                case SPECIAL_MODE3:
                {
                    myState.commandedMode = WeatherCenterDefs.WeatherCenterModes.Mode3;
                    // Mode3 and Mode4 both start the 5-in-one and pressure readings.
                    usb.startReading5inOne();
                    usb.startReadingPressure();
                    WeatherServiceState.Serialize(myState);
                    break;
                }
                case SPECIAL_MODE4:
                {              
                    myState.commandedMode = WeatherCenterDefs.WeatherCenterModes.Mode4;
                    usb.startReading5inOne();
                    usb.startReadingPressure();
                    WeatherServiceState.Serialize(myState);
                    break;
                }
                 case SPECIAL_USE_USBWEBBRIDGE:
                 {
                    // The chosen device is only recorded and saved here; nothing else in this
                    // class acts on it.
                    myState.commandedDevice = WeatherCenterDefs.USBDevice.USBWebBridge;
                    WeatherServiceState.Serialize(myState);
                    break;
                }
                case SPECIAL_USE_WEATHERCENTER:
                {
                    myState.commandedDevice = WeatherCenterDefs.USBDevice.WeatherCenter;
                    WeatherServiceState.Serialize(myState);
                    break;
                }
                case SPECIAL_READ_DUMP :
                {
                    try
                    {
                        // A dump is only produced in Mode1 or Mode3; in other modes the command
                        // returns without opening the pipe.
                        if ((WeatherCenterDefs.WeatherCenterModes.Mode1 == myState.commandedMode) ||
                            (WeatherCenterDefs.WeatherCenterModes.Mode3 == myState.commandedMode))
                        {
                            WeatherCenterDataDump wcdd = new WeatherCenterDataDump();
                            // Fills wcdd from the device before the pipe is offered, so the app
                            // waits during the device read.
                            usb.readData(wcdd);

                            using (NamedPipeServerStream dumpPipe =
                                new NamedPipeServerStream(
                                    SystemDefs.WeatherCenterDefs.WeatherCenterApplicationDataDumpPipe,
                                    PipeDirection.InOut, 1,
                                    PipeTransmissionMode.Byte))
                            {
                                // Allows a single client and blocks until the app connects to the
                                // dump pipe.
                                dumpPipe.WaitForConnection();
                                // Writes groups 1 to 6; disposing the writer inside writeStream
                                // also closes dumpPipe.
                                wcdd.writeStream(dumpPipe);
                            }
                         }
                         break;
                    }
                    catch (Exception e)
                   {
                        // Any failure in readData, pipe creation or writing ends here and is
                        // logged with its cause.
                        WCSMonitor.EventMon.LogWarning("Failed to read or send the data dump on " + SystemDefs.WeatherCenterDefs.WeatherCenterApplicationDataDumpPipe + ": " + e.Message);
                    }
                    break;
                }
               
        
             }
       }


		/// <summary>
		/// The order matters: usb must exist before the processor that reads it, and myState must
		/// be loaded before the third-party flag, MAC address and mode are applied.
		/// </summary>
		protected override void OnStart (string[] args)
		{
			usb = new belvonoUSB ();
			usb.FindTheHid ();
			// Restores the state saved in ServiceStates.xml, or starts in Mode2 when there is none,
			// before the MAC address and portal flag below are applied.
			myState = new SystemDefs.WeatherServiceState (SystemDefs.WeatherCenterDefs.WeatherCenterModes.Mode2);

			// The processor raises newReport for reports read from this usb object.
			reportProcessor = new weatherReportProcessor (usb);
			portalReporter = new webPortalReporter (SystemDefs.WeatherCenterDefs.weatherPortalReportURL);

			// Reports only reach the portal, third parties and the app after these subscriptions.
			reportProcessor.newReport += portalReporter.reportConsumer;
			tp = new ThirdPartyReporter (SystemDefs.WeatherCenterDefs.WeatherCenterThirdPartyPipe);
			// Uses the restored flag, so third-party streaming resumes as it was before the last
			// stop.
			tp.EnableThirdPartyStreaming = myState.sendThirdParty;
			reportProcessor.newReport += tp.reportConsumer;
			AppReporter = new ApplicationReporter (SystemDefs.WeatherCenterDefs.WeatherCenterApplicationPipe);
			// Returns at once; the app reporter starts receiving reports only after the app
			// connects to its pipe.
			AppReporter.subscribeToReports (reportProcessor);

			// An empty saved MAC leaves the portal's mac as it was.
			if (myState.MacAddress != "") 
			{
				webPortalReporter.mac = myState.MacAddress;
			}

			if (myState.sendWebPortal) 
			{
				webPortalReporter.enabled = true;
			}

            
 			// Applies the restored mode the same way the Mode1 to Mode4 commands do.
 			switch (myState.commandedMode)
            {
                case WeatherCenterDefs.WeatherCenterModes.Mode1:
                {
                    usb.stopReading5inOne();
                    usb.stopReadingPressure();
                    break;
                }
                case WeatherCenterDefs.WeatherCenterModes.Mode2:
                {
                    usb.stopReading5inOne();
                    usb.stopReadingPressure();
                    break;
                }
                case WeatherCenterDefs.WeatherCenterModes.Mode3:
                {
			        usb.startReading5inOne();
			        usb.startReadingPressure();
                    break;
                }
                case WeatherCenterDefs.WeatherCenterModes.Mode4:
                {
				    usb.startReading5inOne();
				    usb.startReadingPressure();
                    break;
                }

            }

		}

		/// <summary>
		/// Saves myState so the next OnStart restores the same mode, device, MAC address and
		/// streaming flags.
		/// </summary>
		protected override void OnStop ()
		{
			usb.stopReading5inOne ();
			usb.stopReadingPressure ();
			WeatherServiceState.Serialize (myState);
			reportProcessor = null;
			portalReporter = null;
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null)) 
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// ServiceName must equal the name the installer registers, and both are
		/// BelvonoWeatherCenterService.
		/// </summary>
		private void 
		InitializeComponent ()
		{
			// 
			// WeatherCenterService
			// 
			ServiceName = SystemDefs.WeatherCenterDefs.WeatherCenterServiceName;
		}
	}
}
