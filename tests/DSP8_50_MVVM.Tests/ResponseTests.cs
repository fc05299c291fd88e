using System;
using System.Linq;
using System.Numerics;
using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.Model;
using DSP8_50_MVVM.Plot;
using Xunit;

namespace DSP8_50_MVVM.Tests
{
    /// <summary>
    /// EQ and crossover responses, the EQ band report and the plot's labels.
    /// </summary>
    public class ResponseTests
    {
        private static double dB(Complex c) { return 20 * Math.Log10(c.Magnitude); }

        private static int Nearest(double f)
        {
            double[] fr = ComputeResponse.frequencies;
            return Enumerable.Range(0, fr.Length).OrderBy(i => Math.Abs(fr[i] - f)).First();
        }

        [Fact]
        public void An_eq_band_gives_its_gain_at_its_centre_and_nothing_far_from_it()
        {
            ScriptedUnit.Bare_View_Model();
            double fc = ComputeResponse.frequencies[256];

            PEQ_Response.crunch(fc, -9, Constants.default_q, 2);

            Assert.Equal(-9, dB(PEQ_Response.gains[2, 256]), 6);
            Assert.Equal(0, dB(PEQ_Response.gains[2, 0]), 1);
            Assert.Equal(0, dB(PEQ_Response.gains[1, 256]), 6);
            PEQ_Response.Clear(2);
            Assert.Equal(0, dB(PEQ_Response.gains[2, 256]), 6);
        }

        [Fact]
        public void Crossovers_cut_by_their_alignment_at_the_cut_off()
        {
            ScriptedUnit.Bare_View_Model();
            double fc = ComputeResponse.frequencies[300];

            Crossover_Response.Crunch_HP(0, fc, Crossover_Response.Slopes.dB_12, "Butterworth", 0.707);
            Crossover_Response.Crunch_LP(1, fc, Crossover_Response.Slopes.dB_24, "Linkwitz-Riley", 0.707);
            Crossover_Response.Crunch_HP(2, fc, Crossover_Response.Slopes.ALL_PASS, "Butterworth", 0.707);
            Crossover_Response.Crunch_LP(3, fc, Crossover_Response.Slopes.dB_12, "Chebychev", 0.707);

            Assert.Equal(-3.01, dB(Crossover_Response.hp_gains[0, 300]), 1);
            Assert.Equal(-6.02, dB(Crossover_Response.lp_gains[1, 300]), 1);
            Assert.True(dB(Crossover_Response.hp_gains[0, Nearest(fc / 4)]) < -23);
            Assert.Equal(0, dB(Crossover_Response.hp_gains[2, 0]), 6);
            Assert.True(dB(Crossover_Response.lp_gains[3, Nearest(fc * 4)]) < -20);
        }

        [Fact]
        public void An_eq_band_gain_is_sent_as_a_float()
        {
            var unit = ScriptedUnit.Install();
            var vm = ScriptedUnit.Bare_View_Model();
            unit.Ack();

            Assert.True(vm.peq.Send(3, 10, -6));

            Assert.Equal(new byte[] { 0, 0xA5, Constants.CMD_SET_PEQ, 3, 10, 0xC0, 0xC0, 0, 0, 0xF9 }, unit.Last[..10]);
        }

        [Fact]
        public void Frequency_labels_use_k_above_a_thousand()
        {
            var labels = new XAxisLabelProvider();

            Assert.Equal(1.5.ToString("f1") + "k", labels.FormatCursorLabel(1500.0));
            Assert.Equal(440.0.ToString("f1"), labels.FormatCursorLabel(440.0));
            Assert.Equal("2K", labels.FormatLabel(2000.0));
            Assert.Equal("500", labels.FormatLabel(500.0));
        }
    }
}
