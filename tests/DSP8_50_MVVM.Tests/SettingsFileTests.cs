using System.Linq;
using DSP8_50_MVVM.DataModel;
using DSP8_50_MVVM.Model;
using Xunit;

namespace DSP8_50_MVVM.Tests
{
    public class SettingsFileTests
    {
        [Fact]
        public void A_settings_file_keeps_delays_groups_units_polarity_mutes_and_gains()
        {
            ScriptedUnit.Install();
            USB.usb_device = null;
            var vm = ScriptedUnit.Bare_View_Model();
            vm.delay_eight._samples[3] = 123;
            vm.delay_eight.GroupEnum_5 = Delay_Eight.Group.Group_2;
            vm.delay_eight.Delay_Feet = true;
            vm.delay_eight.PhaseOut6 = true;
            vm.mutes.Mute_CH2 = true;
            vm.peq_f_q_g_collection[7].gain[4] = -4.5;

            var image = new Settings_Image { delay_eight = vm.delay_eight, mutes = vm.mutes, bands = vm.peq_f_q_g_collection.ToArray() };
            var back = Settings_Image.Open(image.Save());

            Assert.Equal(123, back.delay_eight._samples[3]);
            Assert.Equal(Delay_Eight.Group.Group_2, back.delay_eight.GroupEnum_5);
            Assert.True(back.delay_eight.Delay_Feet);
            Assert.Equal("ft", back.delay_eight.sDelay_Units);
            Assert.True(back.delay_eight.PhaseOut6);
            Assert.True(back.mutes.Mute_CH2);
            Assert.False(back.mutes.Mute_CH1);
            Assert.Null(back.mutes.vm);
            Assert.Equal(-4.5, back.bands[7].gain[4]);
            Assert.Equal(31, back.bands.Length);
        }
    }
}
