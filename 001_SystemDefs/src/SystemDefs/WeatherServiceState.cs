/*
 * Keeps the service's settings (device, mode, MAC address, metric use, wind units and which
 * streams are sent) in AppStates.xml beside the program, so they last between runs. The mode
 * constructor loads that file or, when none can be read, fills in defaults and writes them out.
 * The Serialize and DeSerialize helpers do the file work and log failures instead of throwing.
 * XmlSerializer stores only public fields, so the static path fields and baseFolder are never
 * saved.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using SystemDefs;
using WCSMonitor;

namespace SystemDefs
{
    /// <summary>
    /// Serializable class to store service state between service calls
    /// </summary>
    [Serializable()]
    public class WeatherServiceState
    {

        #region Constructors
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor and runs it before filling
        /// fields from the file, so any field missing from the XML keeps these values; kph and
        /// knots are true here but false in the mode constructor's defaults.
        /// </summary>
        public WeatherServiceState()
        {
            this.sendThirdParty = false;
            this.sendWebPortal = false;
            this.useMetric = false;
            this.mph = true;
            this.kph = true;
            this.knots = true;
            this.commandedDevice = WeatherCenterDefs.USBDevice.None;
            this.commandedMode = WeatherCenterDefs.WeatherCenterModes.Mode2;
            this.MacAddress = String.Empty;
        }

        /// <summary>
        /// Constructor for the Weather Station service
        /// Could be called more than once.
        /// Appllications call it to get their last status
        /// </summary>
        public WeatherServiceState(WeatherCenterDefs.WeatherCenterModes cmode)
        {
            // Setting the current directory first makes the path built below point at the same
            // folder Serialize writes to, since Serialize always combines with the program's base
            // directory.
            baseFolder = System.AppDomain.CurrentDomain.BaseDirectory;
            Directory.SetCurrentDirectory(baseFolder);

            DefaultFullName = Path.Combine(Directory.GetCurrentDirectory(), DefaultFileName);
            FileInfo fi = new FileInfo(DefaultFullName);
            //a file that can't be read is made anew, as if there were none
            WeatherServiceState savedState = fi.Exists ? DeSerialize(WeatherServiceState.DefaultFullName) : null;
            // A saved file wins over cmode: the argument is used only when no readable file
            // exists.
            if (savedState != null)
            {
                this.commandedDevice = savedState.commandedDevice;
                this.commandedMode = savedState.commandedMode;
                this.MacAddress = savedState.MacAddress;
                this.useMetric = savedState.useMetric;
                this.sendThirdParty = savedState.sendThirdParty;
                this.sendWebPortal = savedState.sendWebPortal;
                this.knots = savedState.knots;
                this.kph = savedState.kph;
                this.mph = savedState.mph;
                return;
            }
            else
            {
                //create it now
                this.commandedMode = cmode;
                this.sendThirdParty = false;
                this.sendWebPortal = false;
                this.useMetric = false;
                this.mph = true;
                this.kph = false;
                this.knots = false;
                this.commandedDevice = WeatherCenterDefs.USBDevice.None;
                this.MacAddress = String.Empty;
                WeatherServiceState.Serialize(DefaultFileName, this);
            }
        }
        #endregion
        #region variables
        /// <summary>
        /// This initializer runs before either constructor body, so an instance starts in Mode2
        /// unless a constructor or the file says otherwise.
        /// </summary>
        public WeatherCenterDefs.WeatherCenterModes commandedMode = WeatherCenterDefs.WeatherCenterModes.Mode2;
        public string MacAddress;
        public WeatherCenterDefs.USBDevice commandedDevice;
        public bool sendThirdParty;
        public bool sendWebPortal;
        public bool useMetric;
        public bool mph;
        public bool kph;
        public bool knots;
        /// <summary>
        /// Static and set only by the mode constructor, so it stays null until one such instance
        /// has been built.
        /// </summary>
        private static string DefaultFullName;
        private static string DefaultFileName = "AppStates.xml";
        private string baseFolder = "";
        #endregion
        #region Serializers
        public static void Serialize(WeatherServiceState tc)
        {
            try
            {
                String fullDefaultFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultFileName);
                // FileMode.Create empties any existing file, so each save replaces the whole
                // state.
                Stream stream = File.Open(fullDefaultFileName, FileMode.Create);
                XmlSerializer serializer = new XmlSerializer(typeof(WeatherServiceState));

                serializer.Serialize(stream, tc);
                stream.Close();
            }
            catch (Exception ex)
            {
                EventMon.LogWarning(ex.Message.ToString());
            }
        }
        /// <summary>
        /// A relative filename is placed in the program's base folder; an absolute one is used as
        /// it is, because Path.Combine returns it unchanged.
        /// </summary>
        public static void Serialize(string filename, WeatherServiceState tc)
        {
            try
            {
                String fullDefaultFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename);
                Stream stream = File.Open(fullDefaultFileName, FileMode.Create);
                XmlSerializer serializer = new XmlSerializer(typeof(WeatherServiceState));

                serializer.Serialize(stream, tc);
                stream.Close();

            }
            catch (Exception ex)
            {
                EventMon.LogWarning(ex.Message.ToString());
            }
        }
        /// <summary>
        /// Returns a default-built state, never null: a missing file is created empty by
        /// OpenOrCreate, an empty file is not parsed, and a failed read is logged and leaves the
        /// defaults.
        /// </summary>
        public static WeatherServiceState DeSerialize()
        {
            String fullDefaultFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultFileName);
            WeatherServiceState tc = new WeatherServiceState();
            try
            {
             
                using (Stream stream = File.Open(fullDefaultFileName, FileMode.OpenOrCreate))
                {
                    if (stream.Length > 0)
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(WeatherServiceState));
                        tc = (WeatherServiceState)serializer.Deserialize(stream);
                    }
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                EventMon.LogWarning(ex.Message.ToString());
            }
            return tc;
        }
        /// <summary>
        /// Unlike the other overload, this one opens filename as given, relative to the current
        /// directory, and returns null when the file is missing or unreadable; the mode constructor
        /// relies on that null to write fresh defaults.
        /// </summary>
        public static WeatherServiceState DeSerialize(string filename)
        {

            WeatherServiceState tc = null;
            try
            {
                using (Stream stream = File.Open(filename, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(WeatherServiceState));
                    tc = (WeatherServiceState)serializer.Deserialize(stream);
                    stream.Close();
                }

            }
            catch (Exception ex)
            {
                EventMon.LogWarning(ex.Message.ToString());
            }
            return tc;
        }
        #endregion
    }


};
