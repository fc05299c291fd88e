/*
 * Checks the leading bytes of the reports Firmware writes, calling its methods on an instance
 * built without its constructor, with Reply calls made before each call and Written read after.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace DSP8_50_MVVM.Tests
{
    public class FirmwareTests
    {
        [Fact]
        public void A_firmware_record_erases_its_page_then_programs_from_start_to_end()
        {
            var unit = ScriptedUnit.Install();
            // GetUninitializedObject runs no constructor, so every Firmware field keeps its
            // default value.
            var firmware = (Firmware)RuntimeHelpers.GetUninitializedObject(typeof(Firmware));
            MethodInfo programData = typeof(Firmware).GetMethod("ProgramData", BindingFlags.NonPublic | BindingFlags.Instance);
            unit.Reply(0xA5, 1);
            unit.Reply(0xA5, 1);

            object ok = programData.Invoke(firmware, new object[] { 0x001234u, 0x001256u, (ushort)2, new byte[] { 0xAB, 0xCD } });

            Assert.True((bool)ok);
            // The erase report holds 0x00001200, the start 0x001234 with its low byte cleared, in
            // both address fields; the next report holds start, end, length 2 and both data bytes.
            Assert.Equal(new byte[] { 0, 0xA5, 0x01, 0, 0, 0x12, 0x00, 0, 0, 0x12, 0x00 }, unit.Written[0][..11]);
            Assert.Equal(new byte[] { 0, 0xA5, 0x11, 0, 0, 0x12, 0x34, 0, 0, 0x12, 0x56, 0, 2, 0xAB, 0xCD }, unit.Written[1][..15]);
        }

        [Fact]
        public void A_bluetooth_image_erases_every_sector_its_header_and_checksum_reach()
        {
            var unit = ScriptedUnit.Install();
            var firmware = (Firmware)RuntimeHelpers.GetUninitializedObject(typeof(Firmware));

            // The block writer after the erase reaches Windows Forms, which this run does not load.
            Record.Exception(() => firmware.BinarytoEEProm("BT", "1", "today", new System.IO.MemoryStream(new byte[4000]), false, 4096 * 48));

            // 4096 * 48 is 0x030000, and 3, 0, 0 after the command are its three bytes.
            Assert.Equal(new byte[] { 0, 0xA5, Helper.Constants.CMD_ERASE_EE_SECTOR, 3, 0, 0, 2 }, unit.Written[0][..7]);
        }
    }
}
