using System;
using System.Linq;

//Wind Speed
//Based on WindSpeedMPS commanded from SM.
//You can also request this parameter as a specific reading through &windspeed command line parameter.
//<windspeed>7</windspeed> in miles per hour (MPH) rounded to the nearest whole number
//<windspeed>11</windspeed> in kilometers per hour (KPH) rounded to the nearest whole number
//<windspeed>7</windspeed>	in meters per second (MPS) rounded to the nearest tenth
// units will be MPH regardless

// example &windspeed=0 


namespace WebBridgeSimulator.WeatherSensors
{
    /// <summary>
    /// Wind speed as a whole number, limited to 0..999 inclusive.
    /// </summary>
    public class windspeed
    {
        private const int Max = 999;
        private const int Min = 0;
        int speed; 


        public windspeed(int t)
        {
            WindSpeed = t;
		}

        public int WindSpeed
        {
            get { return speed; }
            // An out-of-range value leaves the old speed; from the constructor, that is 0.
            set { if ((Max >= value) && (Min <= value))
                {
                    speed = value;
                }
            }
        }

        public override string ToString()
        {

            return String.Format("&windspeed={0,1:N0}", speed);
        }

        /// <summary>
        /// The format argument g is ignored; the output is the same as ToString().
        /// </summary>
        public string ToString(string g)
        {
            return String.Format("&windspeed={0,1:N0}", speed);
        }



    }// public class windspeed
}// namespace WebBridgeSimulator
