/*
 * Builds the magnitude response plotted for eight output channels. Init lays out a log-spaced
 * frequency grid and hands it to the PEQ and crossover stages, which each keep one complex gain
 * per channel and grid point. ComputePeqGains rebuilds the PEQ gains from the band collection, and
 * the Crossover_Response entry points rebuild one channel's high-pass or low-pass gains; both then
 * call UpDatePlot. UpDatePlot multiplies the three stages' magnitudes at each point, converts the
 * product to decibels and pushes each channel into its own plot series. Init must run before any
 * compute call, since the gain arrays and the frequency grid are only allocated there.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;

using DSP8_50_MVVM.Helper;

namespace DSP8_50_MVVM.Model
{
    public static class ComputeResponse
    {
        
        /// <summary>
        /// Shared frequency grid with one entry per plot point; the crossover's z array is derived
        /// from it at init, and UpDatePlot uses it as the x values of every series.
        /// </summary>
        static public double[] frequencies;
        /// <summary>
        /// UpDatePlot does nothing while this is null, so gains can be computed before a view is
        /// attached.
        /// </summary>
        static public MainView main_View;
        /// <summary>
        /// Band list read by ComputePeqGains; each entry carries a frequency, gain and Q for each
        /// channel.
        /// </summary>
        static public ObservableCollection<PEQ_F_Q_G> peq_f_q_g_collection;

        /// <summary>
        /// Stores the band collection and builds the grid. The grid is geometric: point i is 10 ×
        /// 10^(i × 3.30103 / (PLOT_POINTS − 1)), so the first point is 10 and the last is 10 ×
        /// 10^3.30103 (about 20000), and each point is a constant ratio above the one before.
        /// </summary>
        static public void Init(ref ObservableCollection<PEQ_F_Q_G> _peq_f_q_g_collection)
        {
            peq_f_q_g_collection = _peq_f_q_g_collection;
            double logMultiplier = 3.30103 / (Constants.PLOT_POINTS - 1);
            frequencies = new double[Constants.PLOT_POINTS];
            for (int i = 0; i != Constants.PLOT_POINTS; i++)
            {
                frequencies[i] = 10.0d * Math.Pow(10.0d, i * logMultiplier);
            }
            // Both stages receive the same grid and point count, so their gain arrays share an
            // index with frequencies in UpDatePlot.
            PEQ_Response.InitPeq(Constants.PLOT_POINTS, ref frequencies);
            Crossover_Response.InitCrossover(Constants.PLOT_POINTS, ref frequencies);
        }
        /// <summary>
        /// Rebuilds every channel's PEQ gain curve from scratch. It clears the curve, folds in each
        /// band of the collection for that channel, and finally redraws the plot.
        /// </summary>
        static public void ComputePeqGains(int current_band = -1)
        {
            current_band = -1;  // correction for GUI initialization
            for (int channel = 0; channel != 8; channel++)
            {
                PEQ_Response.Clear(channel);
                if (current_band < 0) // update all
                {
                    foreach (PEQ_F_Q_G tuple in peq_f_q_g_collection)
                    {
                        // A band whose gain on this channel is exactly zero is not passed to
                        // crunch.
                        if (tuple.gain[channel] != 0.0d)
                            PEQ_Response.crunch(tuple.fc[channel], tuple.gain[channel], tuple.q[channel], channel);
                    }
                }
                else
                {
                    double f = peq_f_q_g_collection[current_band].fc[channel];
                    double g = peq_f_q_g_collection[current_band].gain[channel];
                    double q = peq_f_q_g_collection[current_band].q[channel];
                    PEQ_Response.crunch(f, g, q, channel);

                }
            }
            // The redraw uses the crossover gains as they currently stand, because UpDatePlot
            // reads all three gain arrays.
            UpDatePlot();
        }
        /// <summary>
        /// Combines, per channel and grid point, the linear magnitudes of the PEQ, high-pass and
        /// low-pass gains, then converts the product to decibels. Example: a PEQ magnitude of 2 and
        /// a high-pass magnitude of 0.5 give 1, which is 0 dB; a low-pass magnitude of 0.7071 alone
        /// gives about −3.01 dB. A product of zero yields negative infinity from Math.Log10.
        /// </summary>
        static public void UpDatePlot()
        {
            if (main_View is null)
                return;
            // One buffer serves all eight channels and is overwritten for each channel before
            // being appended to that channel's series.
            double[] db_gain = new double[Constants.PLOT_POINTS];
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            for (int i = 0; i != 8; i++) //8 channels of PEQ
            {
                for (int j = 0; j != Constants.PLOT_POINTS; j++)
                {
                    // A unity gain has magnitude 1, so these checks only skip the Magnitude call;
                    // the result is the same either way.
                    if (PEQ_Response.gains[i, j] == Complex.One)
                        db_gain[j] = 1;
                    else
                        db_gain[j] = PEQ_Response.gains[i, j].Magnitude;
                    if (Crossover_Response.hp_gains[i, j] != Complex.One)
                        db_gain[j] *= Crossover_Response.hp_gains[i, j].Magnitude;
                    if (Crossover_Response.lp_gains[i, j] != Complex.One)
                        db_gain[j] *= Crossover_Response.lp_gains[i, j].Magnitude;
                    db_gain[j] = 20 * Math.Log10(db_gain[j]);
                }

                // Without an open plot window, the decibel values are computed and then discarded.
                if (!(main_View.vm.plot_window is null))
                {
                    // Channel index i selects DataSeries i. Each series is cleared before the new
                    // curve is appended, so it holds only the latest response.
                    switch (i)
                    {
                        case 0:
                            main_View.vm.plot_window.vm.DataSeries0.Clear();
                            main_View.vm.plot_window.vm.DataSeries0.Append(frequencies, db_gain);
                            break;
                        case 1:
                            main_View.vm.plot_window.vm.DataSeries1.Clear();
                            main_View.vm.plot_window.vm.DataSeries1.Append(frequencies, db_gain);
                            break;
                        case 2:
                            main_View.vm.plot_window.vm.DataSeries2.Clear();
                            main_View.vm.plot_window.vm.DataSeries2.Append(frequencies, db_gain);
                            break;
                        case 3:
                            main_View.vm.plot_window.vm.DataSeries3.Clear();
                            main_View.vm.plot_window.vm.DataSeries3.Append(frequencies, db_gain);
                            break;
                        case 4:
                            main_View.vm.plot_window.vm.DataSeries4.Clear();
                            main_View.vm.plot_window.vm.DataSeries4.Append(frequencies, db_gain);
                            break;
                        case 5:
                            main_View.vm.plot_window.vm.DataSeries5.Clear();
                            main_View.vm.plot_window.vm.DataSeries5.Append(frequencies, db_gain);
                            break;
                        case 6:
                            main_View.vm.plot_window.vm.DataSeries6.Clear();
                            main_View.vm.plot_window.vm.DataSeries6.Append(frequencies, db_gain);
                            break;
                        case 7:
                            main_View.vm.plot_window.vm.DataSeries7.Clear();
                            main_View.vm.plot_window.vm.DataSeries7.Append(frequencies, db_gain);
                            break;
                    }
                }
            }
            // Timing is read while the stopwatch is still running, so it covers the gain loops and
            // series updates up to this point; both counters advance once per redraw.
            if (main_View.performance != null)
            {
                main_View.performance.Elapsed_0 = String.Format("{0}", stopWatch.Elapsed);
                main_View.performance.Count_0++;
                main_View.performance.Count_1++;
                main_View.performance.Elapsed_1 = String.Format("{0}", stopWatch.Elapsed);
            }
        }

    }
    /// <summary>
    /// Keeps per-channel high-pass and low-pass complex gains over the shared grid. Each gain is
    /// unity until a filter is multiplied in, so a cleared stage leaves UpDatePlot's product
    /// unchanged.
    /// </summary>
    internal static class Crossover_Response
    {
        /// <summary>
        /// Laplace variable jω for each grid point, with ω = 2π × frequency in hertz.
        /// </summary>
        private static Complex[] z;
        public static Complex[,] hp_gains;
        public static Complex[,] lp_gains;
        private static int points;
       
        /// <summary>
        /// Must run before any other member: it allocates the gain arrays, sets them all to unity
        /// and precomputes z from the grid. Calling it again discards any crossover already
        /// applied.
        /// </summary>
        public static void InitCrossover(int numPoints, ref double[] frequencies)
        {
            
            points = numPoints;

            lp_gains = new Complex[8, points];
            hp_gains = new Complex[8, points];
            z = new Complex[points];

            for (int i = 0; i != points; i++)
                for (int channel = 0; channel != 8; channel++)
                {
                    hp_gains[channel, i] = new Complex(1.0d, 0.0d);
                    lp_gains[channel, i] = new Complex(1.0d, 0.0d);
                }

            for (int i = 0; i != points; i++)
            {
                // For a grid point at 1000 Hz this is 0 + j6283.19.
                z[i] = new Complex(0.0d, 2.0d * Math.PI * frequencies[i]);
            }

        }
        /// <summary>
        /// Each value equals the filter order built in TransferHP and TransferLP. Odd values use
        /// one first-order term times second-order sections, and even values use only second-order
        /// sections; ALL_PASS leaves the gains at unity.
        /// </summary>
        public enum Slopes {ALL_PASS=0, dB_6=1, dB_12=2, dB_18=3, dB_24=4, dB_30=5, dB_36=6, dB_42=7, dB_48=8};
        /// <summary>
        /// Replaces a channel's low-pass curve. Clearing first matters because Crunch_LP multiplies
        /// into the existing gains; skipping the clear would stack the new filter on the old one.
        /// </summary>
        public static void Compute_LP_Crossover_Gains(int channel, double frequency, Slopes slope = Slopes.dB_12, string damping = "", double q = 0.707)
        {
            Clear_LP(channel);
            Crunch_LP(channel, frequency, slope, damping, q);
            ComputeResponse.UpDatePlot();

        }
        /// <summary>
        /// High-pass counterpart of Compute_LP_Crossover_Gains; the recorded time also includes the
        /// full plot redraw.
        /// </summary>
        public static void Compute_HP_Crossover_Gains(int channel, double frequency, Slopes slope = Slopes.dB_12, string damping = "", double q = 0.707)
        {
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            Clear_HP(channel);
            Crunch_HP(channel, frequency, slope, damping, q);
            ComputeResponse.UpDatePlot();
            stopWatch.Stop();

            if (ComputeResponse.main_View?.performance != null)
            {
                ComputeResponse.main_View.performance.Elapsed_3 = String.Format("{0}", stopWatch.Elapsed);
                ComputeResponse.main_View.performance.Count_3++;
            }
        }
        public static void Clear_HP(int channel)
        {
            for (int i = 0; i != points; i++)
                hp_gains[channel, i] = Complex.One;
        }
        public static void Clear_LP(int channel)
        {
            for (int i = 0; i != points; i++)
                lp_gains[channel, i] = Complex.One;
        }
        /// <summary>
        /// Second-order high-pass section in normalised S. At S = j (input at the cutoff) it
        /// reduces to jQ, which has magnitude Q, so Q = 0.5 gives about −6.02 dB.
        /// </summary>
        private static Complex hp_transfer(Complex S, double Q)
        {
            return (S * S) / (1 + S * S + S / Q);
        }
        /// <summary>
        /// Second-order low-pass section. At S = j it equals −jQ, so Q = 0.7071 gives about −3.01
        /// dB.
        /// </summary>
        private static Complex lp_transfer(Complex S, double Q)
        {
            return 1.0d / (1 + S * S + S / Q);
        }
        /// <summary>
        /// Response of one high-pass filter at grid point index. Dividing z by the cutoff in
        /// radians per second normalises S so that S = j at the cutoff. "Variable-Q" ignores slope
        /// and yields a single second-order section with the caller's q; the other damping names
        /// pick fixed section Q values for each slope.
        /// </summary>
        public static Complex TransferHP(int index, double radians, Slopes slope, string damping, double q)
        {
            var S = z[index] / radians;
            switch (damping)
            {
                case "Variable-Q":
                    return hp_transfer(S, q);

                case "Butterworth":
                    switch (slope)
                    {
                        case Slopes.dB_6:
                            return S / (1.0d + S);
                        case Slopes.dB_12:
                            return hp_transfer(S, 0.7071);
                        case Slopes.dB_18:
                            return S / (1.0d + S) * hp_transfer(S, 1);
                        case Slopes.dB_24:
                            return hp_transfer(S, 0.5412) * hp_transfer(S, 1.3066);
                        case Slopes.dB_30:
                            return S / (1.0d + S) * hp_transfer(S, 0.618) * hp_transfer(S, 1.6182);
                        case Slopes.dB_36:
                            return hp_transfer(S, 0.5176) * hp_transfer(S, 0.7071) * hp_transfer(S, 1.932);
                        case Slopes.dB_42:
                            return S / (1.0d + S) * hp_transfer(S, 0.5555) * hp_transfer(S, 0.8019) * hp_transfer(S, 2.27);
                        case Slopes.dB_48:                 
                            return hp_transfer(S, 0.5098) * hp_transfer(S, 0.6013) * hp_transfer(S, 0.9) * hp_transfer(S, 2.563);
                    }
                    break;
                case "Bessel":
                    switch (slope)
                    {
                        case Slopes.dB_6:
                            return S / (1 + S);
                        case Slopes.dB_12:
                            // Bessel sections multiply S by per-section factors; TransferLP
                            // divides by the same factors.
                            return hp_transfer(S * 1.2754, 0.5771);
                        case Slopes.dB_18:
                            return S * 1.3270 / (1.0 + S * 1.3270) * hp_transfer(S * 1.4524, 0.691);
                        case Slopes.dB_24:
                            return hp_transfer(S * 1.4192, 0.5219) * hp_transfer(S * 1.5912, 0.8055);
                        case Slopes.dB_30:                    
                            return S * 1.5069 / (1.0 + S * 1.5069) * hp_transfer(S * 1.5610, 0.5635) * hp_transfer(S * 1.7610, 0.9165);
                        case Slopes.dB_36:
                            return hp_transfer(S * 1.6060, 0.5103) * hp_transfer(S * 1.691, 0.6112) * hp_transfer(S * 1.9070, 1.0234);
                        case Slopes.dB_42:
                            return S * 1.6850 / (1.0 + S * 1.6850) * hp_transfer(S * 1.7170, 0.5555) * hp_transfer(S * 1.8240, 0.6608) * hp_transfer(S * 2.0510, 1.1262);
                        case Slopes.dB_48: 
                            return hp_transfer(S * 1.784, 0.506) * hp_transfer(S * 2.195, 1.2258) * hp_transfer(S * 1.959, 0.7109) * hp_transfer(S * 1.838, 0.5597);

                    }
                    break;
                case "Linkwitz-Riley":
                    switch (slope)
                    {
                        case Slopes.dB_12:
                            return hp_transfer(S, 0.5);
                        case Slopes.dB_24:
                            // Two identical sections: at the cutoff each has magnitude 0.7071, so
                            // the product is 0.5, about −6.02 dB.
                            return hp_transfer(S, 0.7071) * hp_transfer(S, 0.7071);
                        case Slopes.dB_36:
                            return hp_transfer(S, 0.5) * hp_transfer(S, 1) * hp_transfer(S, 1);
                        case Slopes.dB_48: 
                            return hp_transfer(S, 0.54) * hp_transfer(S, 1.34) * hp_transfer(S, 0.54) * hp_transfer(S, 1.34);
                    }
                    break;
                case "Chebychev":
                    switch (slope)
                    {
                        case Slopes.dB_6:
                            return S / (1 + S);
                        case Slopes.dB_12:
                            return hp_transfer(S, 0.864);
                        case Slopes.dB_18:
                            return S / (1 + S) * hp_transfer(S, 1.71);
                        case Slopes.dB_24:
                            return hp_transfer(S, 0.7051) * hp_transfer(S, 2.939);
                        case Slopes.dB_30:
                            return S / (1 + S) * hp_transfer(S, 1.188) * hp_transfer(S, 4.4545);
                        case Slopes.dB_36:
                            return hp_transfer(S, 0.6836) * hp_transfer(S, 1.811) * hp_transfer(S, 6.512);
                        case Slopes.dB_42:
                            return S / (1 + S) * hp_transfer(S, 1.092) * hp_transfer(S, 2.577) * hp_transfer(S, 8.849);
                        case Slopes.dB_48: 
                            return hp_transfer(S, 0.6767) * hp_transfer(S, 1.611) * hp_transfer(S, 3.466) * hp_transfer(S, 11.53);
                    }
                    break;            
            }
            return S;
        }
 
        /// <summary>
        /// Low-pass mirror of TransferHP, with the same damping and slope choices and the same
        /// section Q values.
        /// </summary>
        public static Complex TransferLP(int index, double radians, Slopes slope, string damping, double q)
        {
            var S = z[index] / radians;
            switch (damping)
            {
                case "Variable-Q":
                    return lp_transfer(S, q);

                case "Butterworth":
                    switch (slope)
                    {
                        case Slopes.dB_6:
                            return 1.0d / (1.0d + S);
                        case Slopes.dB_12:
                            return lp_transfer(S, 0.7071);
                        case Slopes.dB_18:
                            return 1.0d / (1.0d + S) * lp_transfer(S, 1.0d);
                        case Slopes.dB_24:
                            return lp_transfer(S, 0.5412) * lp_transfer(S, 1.3066);
                        case Slopes.dB_30:
                            return 1.0d / (1.0d + S) * lp_transfer(S, 0.618) * lp_transfer(S, 1.6182);
                        case Slopes.dB_36:
                            return lp_transfer(S, 0.5176) * lp_transfer(S, 0.7071) * lp_transfer(S, 1.932);
                        case Slopes.dB_42:
                            return 1.0d / (1.0d + S) * lp_transfer(S, 0.5555) * lp_transfer(S, 0.8019) * lp_transfer(S, 2.27);
                        case Slopes.dB_48: 
                            return lp_transfer(S, 0.5098) * lp_transfer(S, 0.6013) * lp_transfer(S, 0.9) * lp_transfer(S, 2.563);
                    }
                    break;
                case "Bessel":
                    switch (slope)
                    {
                        case Slopes.dB_6:
                            return 1.0d / (1 + S);
                        case Slopes.dB_12:
                            return lp_transfer(S / 1.2754, 0.5771);
                        case Slopes.dB_18:
                            return 1.0d / (1.0 + S / 1.327) * lp_transfer(S / 1.4524, 0.691);
                        case Slopes.dB_24:
                            return lp_transfer(S / 1.4192, 0.5219) * lp_transfer(S / 1.5912, 0.8055);
                        case Slopes.dB_30:
                            return 1.0d / (1.0d + S / 1.5069) * lp_transfer(S / 1.561, 0.5635) * lp_transfer(S / 1.761, 0.9165);
                        case Slopes.dB_36:
                            return lp_transfer(S / 1.606, 0.5103) * lp_transfer(S / 1.691, 0.6112) * lp_transfer(S / 1.907, 1.0234);
                        case Slopes.dB_42:
                            return 1.0d / (1.0 + S / 1.685) * lp_transfer(S / 1.717, 0.5555) * lp_transfer(S / 1.824, 0.6608) * lp_transfer(S / 2.051, 1.1262);
                        case Slopes.dB_48: 
                            return lp_transfer(S / 1.784, 0.506) * lp_transfer(S / 2.195, 1.2258) * lp_transfer(S / 1.959, 0.7109) * lp_transfer(S / 1.838, 0.5597);

                    }
                    break;
                case "Linkwitz-Riley":
                    switch (slope)
                    {
                        case Slopes.dB_12:
                            return lp_transfer(S, 0.5);
                        case Slopes.dB_24:
                            return lp_transfer(S, 0.7071) * lp_transfer(S, 0.7071);
                        case Slopes.dB_36:
                            return lp_transfer(S, 0.5) * lp_transfer(S, 1.0) * lp_transfer(S, 1.0);
                        case Slopes.dB_48: 
                            return lp_transfer(S, 0.54) * lp_transfer(S, 1.34) * lp_transfer(S, 0.54) * lp_transfer(S, 1.34);
                    }
                    break;
                case "Chebychev":
                    switch (slope)
                    {
                        case Slopes.dB_6:
                            return 1.0d / (1 + S);
                        case Slopes.dB_12:
                            return lp_transfer(S, 0.864);
                        case Slopes.dB_18:
                            return 1.0d / (1 + S) * lp_transfer(S, 1.71);
                        case Slopes.dB_24:
                            return lp_transfer(S, 0.7051) * lp_transfer(S, 2.939);
                        case Slopes.dB_30:
                            return 1.0d / (1 + S) * lp_transfer(S, 1.188) * lp_transfer(S, 4.4545);
                        case Slopes.dB_36:
                            return lp_transfer(S, 0.6836) * lp_transfer(S, 1.811) * lp_transfer(S, 6.512);
                        case Slopes.dB_42:
                            return 1.0d / (1 + S) * lp_transfer(S, 1.092) * lp_transfer(S, 2.577) * lp_transfer(S, 8.849);
                        case Slopes.dB_48: 
                            return lp_transfer(S, 0.6767) * lp_transfer(S, 1.611) * lp_transfer(S, 3.466) * lp_transfer(S, 11.53);
                    }
                    break;
            }
            return S;
        }
        /// <summary>
        /// Multiplies the chosen high-pass response into the channel's existing gains point by
        /// point, so callers must clear first to replace a filter rather than cascade it. ALL_PASS
        /// returns before touching the gains.
        /// </summary>
        public static void Crunch_HP(int channel, double frequency, Slopes slope, string damping, double q)
        {
            if (slope == Slopes.ALL_PASS)
                return;
            for (int i = 0; i != points; i++)
            {
                // The cutoff is converted from hertz to radians per second to match z; for
                // example, 100 Hz becomes about 628.32.
                hp_gains[channel, i] *= TransferHP(i, 2 * Math.PI * frequency, slope, damping, q);
            }
        }
        /// <summary>
        /// Low-pass counterpart of Crunch_HP, with the same accumulate-in-place rule.
        /// </summary>
        public static void Crunch_LP(int channel, double frequency, Slopes slope, string damping, double q)
        {
            if (slope == Slopes.ALL_PASS)
                return;
            for (int i = 0; i != points; i++)
            {
                lp_gains[channel, i] *= TransferLP(i, 2 * Math.PI * frequency, slope, damping, q);
            }
        }
    }
}
