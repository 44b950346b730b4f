/*
 * Derives a barometric pressure from the coefficients of a linked Pressure object. Each setter
 * ignores the value it is given and recomputes its field, while each getter returns the stored
 * result. Because the chain reads getters, the setters must run in the order DUT, then OFF and
 * SENS, then X, then Pvalue.
 */
using System;

namespace WebBridgeSimulator.WeatherSensors
{
    public class PressureMath
    {
        
        Pressure pIn;//link to the originating pressure params
        float dut;
        float off;
        float sens;
        float x;
        float pressureValue;


        public PressureMath(Pressure p)
        {

            pIn = p;
        }

        public float DUT
        {
            get { return dut; }
            set {
                double d;
                d = pIn.TR - pIn.C5;
                float dT = (float)(d / System.Math.Pow(2, 7));
                
                // Example: TR − C5 = 256 gives dT = 2. With A=1 and C=1, dut = 256 − 4 × 0.5 =
                // 254.
                if (pIn.TR >= pIn.C5)
                {
                    dut = (float)(d - dT * dT * (pIn.A / System.Math.Pow(2, pIn.C)));
                }
                else
                {
                    dut = (float)(d - dT * dT * (pIn.A / System.Math.Pow(2, pIn.B)));
                }
            }
        }

        public float OFF
        {
            get { return off; }
            set { off = (pIn.C2 + (pIn.C4 - 1024) * DUT / (16384)) * 4; }
        }

        public float SENS
        {
            get { return sens; }
            set { sens = (pIn.C1 + pIn.C3 * DUT / 1024); }
        }

        public float X
        {
            get { return x; }
            set { x = (float)((SENS * (pIn.PR - 7168) / System.Math.Pow(2, 14)) - OFF); }
        }

        public float Pvalue
        {
            get { return pressureValue; }
            set { pressureValue = (X * 10 / 32 + pIn.C7); }
        }
    }
}
