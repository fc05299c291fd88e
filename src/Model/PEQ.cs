/*
 * Serves the EQ tab one channel at a time. The indexer reads and writes the selected channel's
 * band gains in the view model's shared collection, and each write goes to the unit as a
 * single-band report and then to the response plot. Choosing a channel only changes which gain the
 * indexer uses and refreshes the bindings. Flattening zeroes every band of that channel and sends
 * each band.
 */
using System.Windows.Input;
using Apex.MVVM;
using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.ViewModel;

namespace DSP8_50_MVVM.Model
{
    /// <summary>
    /// The EQ tab's model: the 31 band gains of the channel being edited, bound to the sliders
    /// as [band].
    /// </summary>
    public class PEQ : NotifyObjectBase
    {
        MainViewModel vm;
        private int channel = 0;
        /// <summary>
        /// The band whose slider has focus, or -1 when none; each gain change passes it to
        /// ComputePeqGains.
        /// </summary>
        private int current_band = -1;

        public ICommand Button_All_Flat { get; }
        public ICommand Button_Channel { get; }

        public PEQ(MainViewModel _vm)
        {
            vm = _vm;
            Button_All_Flat = new Command(Execute_All_Flat);
            Button_Channel = new Command(Execute_Channel);
        }

        public double EQ_Min_Gain { get { return Constants.EQ_Min_Gain; } }
        public double EQ_Max_Gain { get { return Constants.EQ_Max_Gain; } }

        public string sChannel { get { return "CH " + (channel + 1); } }

        /// <summary>
        /// A band's gain on the current channel; setting it stores it, sends it and redraws.
        /// </summary>
        public double this[int band]
        {
            get { return vm.peq_f_q_g_collection[band].gain[channel]; }
            set
            {
                vm.peq_f_q_g_collection[band].gain[channel] = value;
                Send(channel, band, value);
                ComputeResponse.ComputePeqGains(current_band);
            }
        }

        /// <summary>
        /// Sends one band's gain: [0, 0xA5, 0xD4, channel, band, gain as 4 bytes, checksum].
        /// </summary>
        internal bool Send(int channel, int band, double gain)
        {
            byte[] send_val = new byte[65];

            send_val[0] = 0;
            send_val[1] = 0xA5;
            send_val[2] = Constants.CMD_SET_PEQ;
            send_val[3] = (byte)channel;
            send_val[4] = (byte)band;
            // The gain fills bytes 5 to 8, so the checksum goes at byte 9 right after it.
            Utils.Double_To_Bytes(gain).CopyTo(send_val, 5);
            send_val[9] = Utils.CalcChecksum(send_val, 9);

            if (USB.Write(ref send_val) == false)
                return false;
            return USB.GetAck() == USB.Errors.OK;
        }

        public void Slider_got_focus(int index, bool focused)
        {
            current_band = focused ? index : -1;
        }

        public void UpdateBands()
        {
            // "Item[]" is the name WPF listens for to refresh indexer bindings, so every band
            // slider rereads its gain.
            OnPropertyChanged("Item[]");
        }

        void Execute_Channel(object obj)
        {
            // The command parameter is the zero-based channel number as text, so "2" shows as CH
            // 3; a non-numeric parameter throws FormatException.
            channel = int.Parse(obj.ToString());
            OnPropertyChanged("sChannel");
            UpdateBands();
        }

        void Execute_All_Flat(object obj)
        {
            foreach (PEQ_F_Q_G band in vm.peq_f_q_g_collection)
            {
                band.gain[channel] = 0;
                // One report per band, each on the same channel.
                Send(channel, band.band, 0);
            }
            ComputeResponse.ComputePeqGains(-1);
            UpdateBands();
        }
    }
}
