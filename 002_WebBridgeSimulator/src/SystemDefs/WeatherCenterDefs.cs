using System;
using System.Text;
using System.IO;
using SystemDefs;

namespace SystemDefs
{
	public class WeatherCenterDefs
	{
		/// <summary>
		/// Enum order is persisted in the state and compared in the service; don't reorder.
		/// </summary>
		public enum WeatherCenterModes
		{
            Mode1, Mode2, Mode3, Mode4
		}

        public enum WeatherCenterServiceCommands
        {
            AppOpen = 128, AppClosing = 129, UseWeatherCenter = 130, UseUSBWebBridge = 131,
            EnableThirdPartyStreaming = 132, DisableThirdPartyStreaming = 133,
            EnableWebPortalStreaming = 134, DisableWebPortalStreaming = 135,
            Register = 136, SetMac = 137, ReadDataDump = 138, Mode1 = 139,  Mode2 = 140, Mode3 = 141, Mode4 = 142
        }


        public enum USBDevice
        {
            None, WeatherCenter, USBWebBridge, both
        }

		public WeatherCenterDefs ()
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

	public class StreamString
	{
		private Stream ioStream;
		private System.Text.UnicodeEncoding streamEncoding;

		public StreamString (Stream ioStream)
		{
			this.ioStream = ioStream;
			streamEncoding = new System.Text.UnicodeEncoding ();
		}

		public string ReadString ()
		{
			int len = 0;

			// Big-endian 2-byte length; ReadByte returning -1 at end of stream gives a negative
			// length, which is the end of the stream.
			len = ioStream.ReadByte () * 256;
			len += ioStream.ReadByte ();
			if (len < 0) {
				throw new EndOfStreamException ();
			}
			byte[] inBuffer = new byte[len];
			// A read may return fewer bytes than asked for, so read until all len have come.
			int read = 0;
			while (read < len) {
				int n = ioStream.Read (inBuffer, read, len - read);
				if (n <= 0) {
					throw new EndOfStreamException ();
				}
				read += n;
			}

			return streamEncoding.GetString (inBuffer);
		}

		public int WriteString (string outString)
		{
			byte[] outBuffer = streamEncoding.GetBytes (outString);
			int len = outBuffer.Length;
			// Strings over 65535 bytes are cut to 65534, an even count so no character is cut in
			// half; the return value counts what is written.
			if (len > UInt16.MaxValue) {
				len = UInt16.MaxValue - 1;
			}
			ioStream.WriteByte ((byte)(len / 256));
			ioStream.WriteByte ((byte)(len & 255));
			ioStream.Write (outBuffer, 0, len);
			ioStream.Flush ();

			return len + 2;
		}
	}
}
