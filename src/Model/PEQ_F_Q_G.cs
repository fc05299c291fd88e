/*
 * Holds one band's centre frequency, Q and gain separately for each of eight channels, all seeded
 * from the constructor's single values.
 */
using System;

namespace DSP8_50_MVVM.Model
{
    [Serializable]
    public class PEQ_F_Q_G
    {
        public int band;
        /// <summary>
        /// Indexed by channel 0–7; ComputePeqGains reads fc, gain and q at the same index.
        /// </summary>
        public double[] fc;
        public double[] q;
        public double[] gain;
        public bool parametric_consumed;

        public bool[] parametric_linked = new bool[8];
        public bool[] third_linked = new bool[8];

        /// <summary>
        /// Every channel starts with identical settings.
        /// </summary>
        public PEQ_F_Q_G(double _freq, double _gain, double _q, int _band)
        {
            fc = new double[8];
            q = new double[8];
            gain = new double[8];
            for (int i = 0; i != 8; i++)
            {
                fc[i] = _freq;
                q[i] = _q;
                gain[i] = _gain;
            }
            band = _band;
        }
    }
}
