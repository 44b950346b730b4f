using System;
using System.Linq;

//Humidity
//Based on incoming SMGen humidity as percentage 0 - 100.
//You can also request this parameter as a specific reading through &humidity command line parameter.
//<humidity>90</humidity>		// Humidity as a percentage from 0 to 100

// example: &humidity=82 
namespace WebBridgeSimulator.WeatherSensors
{
    /// <summary>
    /// Percentage humidity, limited to 0..100 inclusive.
    /// </summary>
    public class humidity
    {
        private const int Max = 100;
        private const int Min = 0;
        int humid;
       
        public humidity(int h)
        {
            Humidity = h;
		}

		

        public int Humidity
        {
            get { return humid; }
            set
            {
                // An out-of-range value is silently ignored. If the constructor gets one, humid
                // stays 0.
                if ((Max >= value) && (Min <= value))
                {
                    humid = value;
                }
            }
        }

        public override string ToString()
        {

            // N0 rounds to an integer and inserts group separators.
            return String.Format("&humidity={0,1:N0}", humid);
        }

    }
}
