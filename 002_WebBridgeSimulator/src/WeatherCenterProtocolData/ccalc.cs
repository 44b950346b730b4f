/*
 * Converts raw integer readings from the weather center into unit-converted strings. Every string
 * uses the invariant culture, so the decimal point is always a dot whatever the machine locale.
 * Temperatures are read as tenths with an offset, wind speed as sixteenths, rain as hundredths of
 * an inch, and pressure is multiplied as given.
 */
using System.Globalization;
using SystemDefs;

namespace WeatherCenterProtocolData
{
    class ccalc
    {
        /// <summary>
        /// Indexed by the device's direction code, so d must be 0 to 15; any larger byte throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static double[] directions = 
        {
                315,      247.5,    292.5,      270,
                337.5,     225,       360,    202.5,
                67.5,       135,      90,        112.5,      
                45,         157.5,     22.5,      180};

         public static string TwoDigits = "{0,F2}";

        public static double KMToMiles = 0.6213711;
        public static double KMtoKnots = 0.539956;
        public static double RFtoInches = 0.01;
        public static double RFInchesToMM = 25.4;
        public static double RFInchesToCM = 2.54;

        public static double HpaToInchesHG = 0.029528;

        /// <summary>
        /// Example: a raw 2200 gives (2200 - 1480) / 10 = 72.0.
        /// </summary>
        public static double convertT(int i)
        {
            return ((double)i - 1480) / 10;
        }

        /// <summary>
        /// Example: a raw 40 gives 40 / 16 = 2.5.
        /// </summary>
        public static double convertWS(int i)
        {
            return ((double)i) / 16;

        }

        /// <summary>
        /// Example: a raw 25 gives 0.25 inches.
        /// </summary>
        public static double convertRF(int i)
        {
            return i * RFtoInches;
        }

        /// <summary>
        /// Example: 72 becomes (72 - 32) * 5 / 9 = 22.22.
        /// </summary>
        public static double ftoc(double f)
        {
            return (f - 32) * 5 / 9;
        }


        public static string temperatureF(int t)
        {
            return convertT(t).ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string temperatureC(int t)
        {
            return ftoc(convertT(t)).ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string ws_kph(int ws)
        {
            // "F" with the invariant culture gives two decimals, so 2.5 becomes "2.50".
            return convertWS(ws).ToString("F", System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string ws_mph(int ws)
        {
            // Example: a raw 40 gives 2.5 * 0.6213711 = 1.553, written as "1.55".
            return (KMToMiles * convertWS(ws)).ToString("F", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string ws_knots(int ws)
        {
            return (KMtoKnots * convertWS(ws)).ToString("F", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string rf_inches(int rf)
        {
            return convertRF(rf).ToString("F", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string rf_mm(int rf)
        {
            return (convertRF(rf) * RFInchesToMM).ToString("F", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string rf_cm(int rf)
        {
            return (convertRF(rf) * RFInchesToCM).ToString("F", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string hpa_inches(int p)
        {
            // Example: p = 1013 gives 29.912, written as "29.91".
            return (HpaToInchesHG * p).ToString("F", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string windir(byte d)
        {
            return directions[d].ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
        }

    }


}
