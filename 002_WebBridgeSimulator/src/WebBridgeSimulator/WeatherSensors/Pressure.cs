using System;
/*
Pressure readings

You can request a subset of readings through command line parameters:
C1=, C2=, C3=, C4=, C5=, C6=, C7=, A=, B=, C=, D=, TR=, PR=
e.g. &C1=BCE5&C2=E24&C3=292&C4=F92&C5=4AA4&C6=35F0&
C7=A41&A=54&B=3E&C=F&D=8&TR=B21B&PR=3E8

When these parameters are set, WeatherCenter responds with the following 
pressure readings
C1, C2, C3, C4, C5, C6, C7, A, B, C, D, TR, PR, T, P

C1, C2…etc. 	The XML tags hold the Hex Values for the requested “External Calibration Coefficients”

A, B, C, D	 The XML tags hold the Hex Values for the requested Calibration Parameters

TR 	This XML tag holds the Hex Value for the requested “Actual Digital Pressure Value”

PR 	This XML tag holds the Hex Value for the requested “Actual Digital Temperature Value”

T 	This XML tag stores the Decimal value for Temperature

P  	This XML tag stores the Decimal value for MB equivalent Barometric Pressure (required if field set to “Metric”)

Fields added/changed in WC_R25:

<humidity>value</humidity>

******************

<pressure>
<dataset>
    C1=bce5&C2=e24&C3=292&C4=f92&C5=4aa4&C6=35f0&C7=a41&A=54&B=3e&C=f&D=8&TR=b1db&PR=3e8
    </dataset>
      <C1>bce5</C1>
      <C2>e24</C2>
      <C3>292</C3>
      <C4>f92</C4>
      <C5>4aa4</C5>
      <C6>35f0</C6>
      <C7>a41</C7>
      <A>54</A>
      <B>3e</B>
      <C>f</C>
      <D>8</D>
      <TR>b1db</TR>
      <PR>3e8</PR>
      <T>34.5</T>
      <P>1017.1</P>
    </pressure>

 Pressure OBJECTS:
 Pressure (containing all the hex parameters)
 PressureMath (all the variables to maintain the precision needed to re-create barometer)
 
 
    Equations per WeatherCenter SDK
    DUT = (Actual digital pressure) – dT
    Where dT = Difference between actual and reference temp dut = Dt = TR - C5 - ((TR - C5)/2^7)^2 * (A / 2^C) ..or... Dt = TR - C5 - ((TR - C5)/2^7)^2 * (A / 2^B) 

If ((Actual Digital Temperature) < C5 (negative)) then A, B, C = ((A / 2^B)* 2^5 or ((A / 2^C)* 2^5) 
If ((Actual Digital Temperature) > C5 (positive)) then A, B, C = ((A / 2^B)*2^4, or ((A / 2^C)*2^4)

OFF = Temp offset at 25C
off = [C2 + (C4 – 1024) * DUT / 2^14] * 4

SENS = Sensitivity at 25C
sens = [C1 + C3 * DUT / 2^10] 

Pressure (mb) = X * 10 / 32 + C7 
X = [sens * (TR – 7168) / 2^14 - off]

https://www.amsys-sensor.com/downloads/datasheets/AMSYS_DS_AMSYS414_009696.pdf
 
*/
namespace WebBridgeSimulator.WeatherSensors
{
    /// <summary>
    /// Holds the raw calibration coefficients and readings as integers. Each setter accepts a value
    /// only inside its Min..Max range; an out-of-range value is logged and the previous value is
    /// kept, so a rejected set never throws.
    /// </summary>
    public class Pressure
    {
        /// <summary>
        /// Ranges for C1..C7. C1 and C5 span the full UInt16 range at the top, so for them only the
        /// lower bound can reject a value.
        /// </summary>
        private static UInt16 C1Max = 65535; 
        private static UInt16 C2Max = 8191;
        private static UInt16 C3Max = 1024;
        private static UInt16 C4Max = 4096;
        private static UInt16 C5Max = 65535;
        private static UInt16 C6Max = 16384;
        private static UInt16 C7Max = 2600;
        
        /// <summary>
        /// A and B take six bits (1..63); C and D take four bits (1..15). The byte type allows up
        /// to 255, so these limits are the only check.
        /// </summary>
        private static byte AMax = 63; // 00111111
        private static byte BMax = 63; // 00111111
        private static byte CMax = 15; // 00001111
        private static byte DMax = 15; // 00001111
        
        /// <summary>
        /// PR and TR use the whole UInt16 range, so their setters can never reject a value.
        /// </summary>
        private static UInt16 PRMax = 65535;
        private static UInt16 TRMax = 65535;
   
        /// <summary>
        /// A nonzero minimum (C1 256, C5 4096, C7 2400) also sets the starting value of that field
        /// through the initializers below.
        /// </summary>
        private static UInt16 C1Min = 256;
        private static UInt16 C2Min = 0;
        private static UInt16 C3Min = 0;
        private static UInt16 C4Min = 0;
        private static UInt16 C5Min = 4096;
        private static UInt16 C6Min = 0;
        private static UInt16 C7Min = 2400;
        
        /// <summary>
        /// A, B, C and D start at 1, never 0. PressureMath divides A by 2 raised to C or B, so an
        /// exponent of 1 halves A.
        /// </summary>
        private static byte AMin = 1;
        private static byte BMin = 1;
        private static byte CMin = 1;
        private static byte DMin = 1;
        
        private static UInt16 PRMin = 0;
        private static UInt16 TRMin = 0;

        /// <summary>
        /// Every field starts at its minimum. A new Pressure therefore formats to valid in-range
        /// values before any setter runs.
        /// </summary>
        private UInt16 c1 = C1Min;
        private UInt16 c2 = C2Min;
        private UInt16 c3 = C3Min;
        private UInt16 c4 = C4Min;
        private UInt16 c5 = C5Min;
        private UInt16 c6 = C6Min;
        private UInt16 c7 = C7Min;

        private byte a =  AMin;
        private byte b = BMin;
        private byte c = CMin;
        private byte d = DMin;

        private UInt16 pr = PRMin;
        private UInt16 tr = TRMin;


        public Pressure()
        {

        }

        public UInt16 C1
        {
            get
            {
                return c1;
            }
            set
            {
                // Both bounds are inclusive. For C1, 256 and 65535 are accepted and 255 is
                // rejected.
                if ((C1Max >= value) && (C1Min <= value))
                {
                    c1 = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure C1 range errors");
                }
            }
        }

        public UInt16 C2
        {
            get
            {
                return c2;
            }
            set
            {
                if ((C2Max >= value) && (C2Min <= value))
                {
                    c2 = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure C2 range errors");
                }
            }
        }

        public UInt16 C3
        {
            get
            {
                return c3;
            }
            set
            {
                if ((C3Max >= value) && (C3Min <= value))
                {
                    c3 = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure C3 range errors");
                }
            }
        }

        public UInt16 C4
        {
            get
            {
                return c4;
            }
            set
            {
                if ((C4Max >= value) && (C4Min <= value))
                {
                    c4 = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure C4 range errors");
                }
            }
        }

        public UInt16 C5
        {
            get
            {
                return c5;
            }
            set
            {
                if ((C5Max >= value) && (C5Min <= value))
                {
                    c5 = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure C5 range errors");
                }
            }
        }

        public UInt16 C6
        {
            get
            {
                return c6;
            }
            set
            {
                if ((C6Max >= value) && (C6Min <= value))
                {
                    c6 = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure C6 range errors");
                }
            }
        }

        public UInt16 C7
        {
            get
            {
                return c7;
            }
            set
            {
                if ((C7Max >= value) && (C7Min <= value))
                {
                    c7 = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure C7 range errors");
                }
            }
        }

        public byte A
        {
            get
            {
                return a;
            }
            set
            {
                if ((AMax >= value) && (AMin <= value))
                {
                    a = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure A-parameter range errors");
                }
            }
        }

        public byte B
        {
            get
            {
                return b;
            }
            set
            {
                if ((BMax >= value) && (BMin <= value))
                {
                    b = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure B-parameter range errors");
                }
            }
        }

        public byte C
        {
            get
            {
                return c;
            }
            set
            {
                if ((CMax >= value) && (CMin <= value))
                {
                    c = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure C-parameter range errors");
                }
            }
        }

        public byte D
        {
            get
            {
                return d;
            }
            set
            {
                if ((DMax >= value) && (DMin <= value))
                {
                    d = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure D-parameter range errors");
                }
            }
        }

        public UInt16 PR
        {
            get
            {
                return pr;
            }
            set
            {
                if ((PRMax >= value) && (PRMin <= value))
                {
                    pr = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure PR parameter range errors");
                }
            }
        }

        public UInt16 TR
        {
            get
            {
                return tr;
            }
            set
            {
                if ((TRMax >= value) && (TRMin <= value))
                {
                    tr = value;
                }
                else
                {
                    WCSMonitor.EventMon.LogWarning("Pressure TR-parameter range errors");
                }
            }
        }


        // These properties return strings for use in message formatting.
        public string C1Str
        {
            // X4 pads to four uppercase hex digits, so c1 = 256 gives "&C1=0100".
            get { return "&C1=" + String.Format("{0:X4}", c1); }
        }

        public string C2Str
        {
            get { return String.Format("&C2={0:X4}", c2); }
        }

        public string C3Str
        {
            get { return String.Format("&C3={0:X4}", c3); }
        }

        public string C4Str
        {
            get { return String.Format("&C4={0:X4}", c4); }
        }

        public string C5Str
        {
            get { return String.Format("&C5={0:X4}", c5); }
        }

        public string C6Str
        {
            get { return String.Format("&C6={0:X4}", c6); }
        }

        public string C7Str
        {
            get { return String.Format("&C7={0:X4}", c7); }
        }

        public string AStr
        {
            // X2 gives two uppercase hex digits, which is enough because A is at most 63 (3F).
            get { return String.Format("&A={0:X2}", A); }
        }

        public string BStr
        {
            get { return String.Format("&B={0:X2}", B); }
        }

        public string CStr
        {
            get { return String.Format("&C={0:X2}", C); }
        }

        public string DStr
        {
            get { return String.Format("&D={0:X2}", D); }
        }

        /// <summary>
        /// PStr writes the PR value under the "TR=" key, and TStr writes TR under "PR=". This
        /// matches the header, where TR is the pressure value and PR the temperature value.
        /// </summary>
        public string PStr
        {
            get { return String.Format("&TR={0:X4}", PR); }
        }

        public string TStr
        {
            get { return String.Format("&PR={0:X4}", TR); }
        }

        public override string ToString()
        {
            // Order matters to the receiver: C1..C7, then A..D, then TStr (key PR) before PStr
            // (key TR).
            return "&mt=pressure" + C1Str + C2Str + C3Str + C4Str + C5Str + C6Str + C7Str + AStr + BStr + CStr + DStr + TStr + PStr;
        }

       

        
    }// public class Pressure
}// namespace WebBridgeSimulator
