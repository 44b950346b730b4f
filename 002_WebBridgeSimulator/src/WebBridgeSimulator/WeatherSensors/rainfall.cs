using System;
using System.Linq;
/*
 * Rainfall
Based on incoming SMGen rainfall as a decimal from 0.0 to 999.9.
You can also request this parameter as a specific reading through &rainfall command line parameter.
In .3 versions of object model, these rain values are hundredths at the finest level of precision, e.g.
<rainfall>0.43</rainfall>
In .4 the absolute precision is tenths, e.g.
<rainfall>0.4</rainfall>
It is expected that the backup logic will alter and manipulate this value based on need and circumstance.
This parameter may require detailed logic for values related to rainfall buckets and hours of the day.

 */
 


 namespace WebBridgeSimulator.WeatherSensors
{
    /// <summary>
    /// Rainfall as a decimal, limited to 0.0..999.9 inclusive.
    /// </summary>
    public class rainfall
    {
        private static readonly decimal Max = 999.9m;
        private static readonly decimal Min = 0.0m;
        decimal rain = 0.0m;


        public rainfall(decimal t)
        {
            RainFall = t;
		}

        public decimal RainFall
        {
            get { return rain; }
            set
            {
                // An out-of-range value is silently ignored, so the previous value (initially 0.0)
                // is kept.
                if ((Max >= value) && (Min <= value))
                {
                    rain = value;
                }
            }
        }

        public override string ToString()
        {

            // F2 keeps hundredths of an inch, the precision of the device, so 0.43 is written as "0.43".
            return String.Format("&rainfall={0,1:F2}", RainFall);
        }



    }// public class rainfall
}// namespace WebBridgeSimulator
