using DSP8_50_MVVM.Helper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DSP8_50_MVVM.Tests
{
    public class UsbTests
    {
        [Fact]
        public void Write_Get_Ack_succeeds_only_on_an_ack()
        {
            var unit = ScriptedUnit.Install();
            byte[] report = new byte[65];

            unit.Ack();
            Assert.True(USB.Write_Get_Ack(ref report));

            unit.Reply(0xA5, 0x24);
            Assert.False(USB.Write_Get_Ack(ref report));
            Assert.Equal(2, unit.Written.Count);
        }

        [Fact]
        public void GetAck_reports_the_link_state()
        {
            var unit = ScriptedUnit.Install();
            Assert.Equal(USB.Errors.Timed_out, USB.GetAck());

            USB.Enabled = false;
            Assert.Equal(USB.Errors.OK, USB.GetAck());

            USB.usb_device = null;
            Assert.Equal(USB.Errors.Not_connected, USB.GetAck());
            Assert.Empty(unit.Written);
        }

        [Fact]
        public void Find_Dirty_maps_each_bit_to_its_block_highest_first()
        {
            byte[] reply = new byte[65];
            reply[4] = 0x01;            // bit 0: Turn_On_Delay_Dirty
            reply[5] = 0x14;            // bits 10 and 12: Crossover_HP_CH_Dirty, Delay_In_Dirty
            reply[9] = 0x80;            // bit 47: Global_Dirty

            var stack = Utils.Find_Dirty(7, ref reply);

            Assert.Equal(new[] { Utils.PSC_Dirty.Global_Dirty, Utils.PSC_Dirty.Delay_In_Dirty,
                                 Utils.PSC_Dirty.Crossover_HP_CH_Dirty, Utils.PSC_Dirty.Turn_On_Delay_Dirty }, stack.ToArray());
        }

        [Fact]
        public void GetLine_skips_comment_lines_and_cuts_trailing_comments()
        {
            var reader = new System.IO.StreamReader(new System.IO.MemoryStream(
                System.Text.Encoding.ASCII.GetBytes("# header\n1a2b3c0d 00000001 #sync\n")));
            string line = "";

            Assert.True(Utils.GetLine(reader, ref line));
            Assert.Equal("1a2b3c0d 00000001", line);
            Assert.False(Utils.GetLine(reader, ref line));
        }
    }
}
