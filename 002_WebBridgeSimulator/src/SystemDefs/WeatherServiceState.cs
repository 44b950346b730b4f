/*
 * Keeps the commanded mode, USB device, MAC address and the two send flags, and stores them as XML
 * in a file in the application's base directory. The one-argument constructor loads that file when
 * it exists. When the file is missing or unreadable, it writes a new file with the caller's mode.
 * The static methods do the XML work, and they log errors instead of throwing.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using static SystemDefs.WeatherCenterDefs;

namespace SystemDefs
{
    [Serializable]
    public class WeatherServiceState
    {
        static string DefaultFileName = "ServiceStates.xml";
        /// <summary>
        /// Static, so it is shared by all instances; it stays empty until the loading constructor
        /// first runs.
        /// </summary>
        static string DefaultFullName = "";

        public string MacAddress;
        public WeatherCenterModes commandedMode = WeatherCenterModes.Mode2;
        public WeatherCenterDefs.USBDevice commandedDevice;
        public bool sendThirdParty;
        public bool sendWebPortal;
        /// <summary>
        /// Private, so XmlSerializer does not write it; only the loading constructor sets it.
        /// </summary>
        private string baseFolder = "";

        /// <summary>
        /// Public parameterless constructor that XmlSerializer needs when it reads the file; it
        /// never touches the disk.
        /// </summary>
        public WeatherServiceState()
        {
            sendThirdParty = false;
            sendWebPortal = false;
            commandedDevice = WeatherCenterDefs.USBDevice.None;
            commandedMode = WeatherCenterModes.Mode2;
            MacAddress = string.Empty;
        }

       public WeatherServiceState(WeatherCenterModes cmode)
        {
            baseFolder = System.AppDomain.CurrentDomain.BaseDirectory;
            // Changes the current directory for the whole process, so that the next line's
            // GetCurrentDirectory returns the base directory.
            Directory.SetCurrentDirectory(baseFolder);
            DefaultFullName = Path.Combine(System.IO.Directory.GetCurrentDirectory(), DefaultFileName);
            WCSMonitor.EventMon.LogWarning("41 Got here");
            FileInfo fileInfo = new FileInfo(DefaultFullName);
            // If the file exists and can be read, the saved values replace cmode. If not, cmode is
            // used and written out as a new file.
            WeatherServiceState savedState = fileInfo.Exists ? DeSerialize(DefaultFullName) : null;
            if (savedState != null)
            {
                WCSMonitor.EventMon.LogWarning("46 Got here" + DefaultFullName);
                WCSMonitor.EventMon.LogWarning("48 Got here" );
                this.commandedDevice = savedState.commandedDevice;
                this.commandedMode = savedState.commandedMode;
                this.MacAddress = savedState.MacAddress;
                this.sendThirdParty = savedState.sendThirdParty;
                this.sendWebPortal = savedState.sendWebPortal;
            }
            else
            {
                this.commandedMode = cmode;
                this.sendThirdParty = false;
                this.sendWebPortal = false;
                this.commandedDevice = WeatherCenterDefs.USBDevice.None;
                this.MacAddress = string.Empty;
                // The two-argument overload joins this bare name with the base directory, so the
                // write goes to the same path as DefaultFullName.
                Serialize(DefaultFileName, this);
            }
           WCSMonitor.EventMon.LogWarning("65 Got here" );
        }

       /// <summary>
       /// FileMode.Create truncates any existing file, so each call fully replaces the saved state.
       /// </summary>
       public static void Serialize(WeatherServiceState tc)
        {
            try
            {
                string filename = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, DefaultFileName);
                Stream writer = File.Open(filename, FileMode.Create, FileAccess.Write);
                XmlSerializer x = new XmlSerializer(typeof(WeatherServiceState));
                x.Serialize(writer, tc);
                writer.Close();
            }
            catch (Exception e)
            {

                WCSMonitor.EventMon.LogWarning("WeatherServiceState Serialize Method:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Path.Combine returns the filename unchanged when it is already rooted, so callers may
        /// pass an absolute path or a name relative to the base directory.
        /// </summary>
        public static void Serialize(string filename, WeatherServiceState tc)
        {
            try
            {
                string fn = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, filename);
                Stream writer = File.Open(fn, FileMode.Create, FileAccess.Write);
                XmlSerializer x = new XmlSerializer(typeof(WeatherServiceState));
                x.Serialize(writer, tc);
                writer.Close();
            }
            catch (Exception e)
            {

                WCSMonitor.EventMon.LogWarning("WeatherServiceState 2 param Serialize  Method:" + e.Message.ToString());
            }
        }
        
        
        /// <summary>
        /// Returns null after logging if anything fails. OpenOrCreate turns a missing path into an
        /// empty file, which then fails to parse and gives null.
        /// </summary>
        public static WeatherServiceState DeSerialize(string filename)
        {
            WeatherServiceState state = null;
            try
            {
                using (Stream reader = File.Open(filename, FileMode.OpenOrCreate, FileAccess.Read)) //Open file for read
                {
                    XmlSerializer x = new XmlSerializer(typeof(WeatherServiceState));
                    state = (WeatherServiceState)x.Deserialize(reader);
                    reader.Close();
                }
            }
            catch (Exception e)
            {

                WCSMonitor.EventMon.LogWarning("WeatherServiceState Deserialize Method:" + e.Message.ToString());
            }
            return state;
        }
    }
        
}
