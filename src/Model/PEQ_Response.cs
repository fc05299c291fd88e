using System;
using System.Numerics;

namespace DSP8_50_MVVM.Model
{
    /// <summary>
    /// Per-channel response of the EQ bands, kept apart from the crossover response so each can
    /// be recomputed on its own.
    /// </summary>
    public static class PEQ_Response
    {
        static public MainView main_View;
        public static Complex[,] gains;
        private static Complex[] z;
        private static int points;

        public static void InitPeq(int numPoints, ref double[] frequencies)
        {
            points = numPoints;
            gains = new Complex[8, points];
            z = new Complex[points];
            for (int i = 0; i != points; i++)
                z[i] = new Complex(0.0d, frequencies[i]);
            for (int channel = 0; channel != 8; channel++)
                Clear(channel);
        }

        public static void Clear(int channel)
        {
            for (int i = 0; i != points; i++)
                gains[channel, i] = Complex.One;
        }

        /// <summary>
        /// Multiplies in the peaking section (S² + S·A/Q + 1)/(S² + S/(A·Q) + 1) with S = j·f/fc and
        /// A = 10^(gain/40). At S = j its magnitude is A², the band's gain in dB.
        /// </summary>
        public static void crunch(double fc, double gain, double q, int channel)
        {
            double A = Math.Pow(10.0d, gain / 40.0d);
            for (int i = 0; i != points; i++)
            {
                Complex S = z[i] / fc;
                gains[channel, i] *= (S * S + S * A / q + 1) / (S * S + S / (A * q) + 1);
            }
        }
    }
}
