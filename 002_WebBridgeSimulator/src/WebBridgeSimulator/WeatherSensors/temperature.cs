/*
 * Holds one integer temperature and formats it as an &temperature= query parameter.
 */
using System;

// as example: &temperature=34 

namespace WebBridgeSimulator.WeatherSensors
{
    public class temperature
    {
        private const int Max = 120;
        private const int Min = -99;
        private int temp = 32;
        public temperature(int t)
        {
            Temperature = t;
        }

        public int Temperature
        {
            get { return temp; }
            set
            {
                temp = value;
            }
        }

        public override string ToString()
        {
            // N0 prints a whole number with the culture's group separators, so 34 becomes
            // "&temperature=34".
            return String.Format("&temperature={0,1:N0}", temp);
        }

    }
}
