using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.Model;
using Xunit;

namespace DSP8_50_MVVM.Tests
{
    /// <summary>
    /// Mutes, delay and polarity: each control's model sends its report to the unit.
    /// </summary>
    public class OutputTests
    {
        [Fact]
        public void Muting_one_output_sends_the_whole_mask()
        {
            var unit = ScriptedUnit.Install();
            var vm = ScriptedUnit.Bare_View_Model();
            unit.Ack();

            vm.mutes.Mute_CH3 = true;

            Assert.Equal(new byte[] { 0, 0xA5, 0xBA, 0x04, 0, 0xFF, 0xFF, 0, 0x9E }, unit.Last[..9]);
        }

        [Fact]
        public void Mute_all_mutes_every_output()
        {
            var unit = ScriptedUnit.Install();
            var vm = ScriptedUnit.Bare_View_Model();
            for (int i = 0; i != 8; i++)
                unit.Ack();

            vm.mutes.Execute_Mute_All_Command(true);

            Assert.Equal(8, unit.Written.Count);
            Assert.Equal(0xFF, unit.Last[3]);
            Assert.True(vm.mutes.Mute_CH8);
        }

        [Fact]
        public void A_delay_in_milliseconds_is_sent_in_samples_and_read_back_in_another_unit()
        {
            var unit = ScriptedUnit.Install();
            var delay = new Delay_Eight();
            unit.Ack();

            delay.DelayInUnits_0 = 1.0;

            Assert.Equal(new byte[] { 0, 0xA5, 0xD3, 0, 48, 0, 0x57 }, unit.Last[..7]);
            delay.Delay_Millimeters = true;
            Assert.Equal(48 * 7.145833, delay.DelayInUnits_0, 3);
            Assert.Equal("mm", delay.sDelay_Units);
        }

        [Fact]
        public void A_group_moves_together_and_stops_at_the_576_sample_limit()
        {
            var unit = ScriptedUnit.Install();
            var delay = new Delay_Eight();
            delay.GroupEnum_1 = Delay_Eight.Group.Group_0;
            delay._samples[0] = 100;
            delay._samples[1] = 500;
            unit.Ack();
            unit.Ack();

            delay.DelayInUnits_0 = 12.0;

            Assert.Equal(176, delay._samples[0], 6);
            Assert.Equal(576, delay._samples[1], 6);
            Assert.Equal(new byte[] { 0x02, 0x40, 1 }, unit.Last[3..6]);
        }

        [Fact]
        public void Polarity_is_sent_as_one_byte_with_its_checksum()
        {
            var unit = ScriptedUnit.Install();
            var delay = new Delay_Eight();
            unit.Ack();

            delay.PhaseOut2 = true;

            Assert.Equal(new byte[] { 0, 0xA5, 0xCE, 0x04, 0x88 }, unit.Last[..5]);
        }
    }
}
