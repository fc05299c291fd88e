/*
 * Binds the main window to the unit's models and keeps polling the unit. The constructor opens the
 * error log, builds the models, one EQ band per third-octave frequency and eight crossover
 * controls, points each window section at its model and checks which USB device is present.
 * Polling begins only when init starts the 250 ms timer. Each tick refreshes the status, calls
 * Utils.Get_Dirty for a connected PS8 while status is allowed, and reads every open meter with one
 * USB request and reply. The plot and meter windows open through their Show_ properties, and
 * closing them clears the field or slot that those getters and the tick check.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Apex.MVVM;
using DSP8_50_MVVM.Controls;
using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.Model;
using DSP8_50_MVVM.Plot;
using DSP8_50_MVVM.Plot.Meters;
using DSP8_50_MVVM.Properties;

namespace DSP8_50_MVVM.ViewModel
{
    /// <summary>
    /// Holds the models, the connection state, the poll timer and the plot and meter windows of
    /// the main window.
    /// </summary>
    public class MainViewModel : NotifyObjectBase
    {
        public enum Connected_Device_Enum { NONE, PS8, BOOTLOADER }

        MainView mv;
        public Status status;
        public Serialize serialize;
        public Setup setup;
        public Firmware firmware;
        public PEQ peq;
        public Delay_Eight delay_eight;
        public Mutes mutes;
        public Packets packets;
        public ObservableCollection<PEQ_F_Q_G> peq_f_q_g_collection = new ObservableCollection<PEQ_F_Q_G>();

        public ucCrossover ucCrossover_ch_1;
        public ucCrossover ucCrossover_ch_2;
        public ucCrossover ucCrossover_ch_3;
        public ucCrossover ucCrossover_ch_4;
        public ucCrossover ucCrossover_ch_5;
        public ucCrossover ucCrossover_ch_6;
        public ucCrossover ucCrossover_ch_7;
        public ucCrossover ucCrossover_ch_8;
        internal ucCrossover[] crossovers;

        public Connected_Device_Enum current_device = Connected_Device_Enum.NONE;
        /// <summary>
        /// Takes the old value on every assignment to Connected_Device, even one that repeats it:
        /// two NONE checks in a row leave both fields NONE.
        /// </summary>
        public Connected_Device_Enum Last_Connection = Connected_Device_Enum.NONE;

        public DispatcherTimer Timer = new DispatcherTimer();
        /// <summary>
        /// While true each tick returns at once, but the timer keeps running, so clearing it
        /// resumes polling on the next tick.
        /// </summary>
        public bool Disable_Timer = false;
        /// <summary>
        /// When false, Timer_Mute sends nothing and starts no timer.
        /// </summary>
        public bool enable_timer_mute = true;

        public PlotWindow plot_window;
        public bool _show_plot;
        /// <summary>
        /// Slot 0 is input, 1 internal and 2 output, in the same order as meter_properties and
        /// meter_titles; a non-null slot is an open window that each tick reads.
        /// </summary>
        private SingleMeter[] meters = new SingleMeter[3];
        /// <summary>
        /// Each entry must match its property's name, or the change notice for that slot reaches no
        /// binding.
        /// </summary>
        private static readonly string[] meter_properties = { "Show_Input_Meter", "Show_Internal_Meter", "Show_Output_Meter" };
        private static readonly string[] meter_titles = { "Input", "Internal", "Output" };

        private string _debug_textviewer = "";
        private bool _debug_win_ischecked;

        public ICommand Button_Mute_All { get; }
        public ICommand Button_Close_All_Meters { get; }
        public ICommand Button_PSC_Uploader { get; }

        public MainViewModel(MainView _mv)
        {
            mv = _mv;

            // The folder has to exist first because StreamWriter does not create folders;
            // CreateDirectory does nothing when it is already there, and append mode keeps earlier
            // log entries.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Constants.Document_Dir);
            Directory.CreateDirectory(dir);
            Utils.log_file_stream = new StreamWriter(Path.Combine(dir, "Error_Log.txt"), true);

            status = new Status(this);
            serialize = new Serialize(this);
            setup = new Setup();
            firmware = new Firmware(mv, this);
            peq = new PEQ(this);
            delay_eight = new Delay_Eight();
            mutes = new Mutes(this);
            packets = new Packets(this);

            for (int band = 0; band != Constants.ThirdOctaveFreq.Length; band++)
                peq_f_q_g_collection.Add(new PEQ_F_Q_G(Constants.ThirdOctaveFreq[band], 0, Constants.default_q, band));
            ComputeResponse.Init(ref peq_f_q_g_collection);

            // Channel numbers 0 to 7 map to CH_1 to CH_8, and the crossovers array keeps that
            // order for UpdateAll.
            ucCrossover_ch_1 = new ucCrossover(0);
            ucCrossover_ch_2 = new ucCrossover(1);
            ucCrossover_ch_3 = new ucCrossover(2);
            ucCrossover_ch_4 = new ucCrossover(3);
            ucCrossover_ch_5 = new ucCrossover(4);
            ucCrossover_ch_6 = new ucCrossover(5);
            ucCrossover_ch_7 = new ucCrossover(6);
            ucCrossover_ch_8 = new ucCrossover(7);
            crossovers = new ucCrossover[] { ucCrossover_ch_1, ucCrossover_ch_2, ucCrossover_ch_3, ucCrossover_ch_4,
                                             ucCrossover_ch_5, ucCrossover_ch_6, ucCrossover_ch_7, ucCrossover_ch_8 };
            mv.stk_panel_CH_1_Crossover.Children.Add(ucCrossover_ch_1);
            mv.stk_panel_CH_2_Crossover.Children.Add(ucCrossover_ch_2);
            mv.stk_panel_CH_3_Crossover.Children.Add(ucCrossover_ch_3);
            mv.stk_panel_CH_4_Crossover.Children.Add(ucCrossover_ch_4);
            mv.stk_panel_CH_5_Crossover.Children.Add(ucCrossover_ch_5);
            mv.stk_panel_CH_6_Crossover.Children.Add(ucCrossover_ch_6);
            mv.stk_panel_CH_7_Crossover.Children.Add(ucCrossover_ch_7);
            mv.stk_panel_CH_8_Crossover.Children.Add(ucCrossover_ch_8);

            Button_Mute_All = new Command(Execute_Mute_All_Command);
            Button_Close_All_Meters = new Command(Execute_Close_All_Meters_Commands);
            Button_PSC_Uploader = new Command(Execute_PSC_Uploader);

            mv.grpBx_Plot.DataContext = this;
            mv.tabItem_debug.DataContext = this;
            mv.btn_Mute_All.DataContext = this;
            mv.btn_PSC_Uploader.DataContext = this;
            mv.pulse_led.DataContext = status;
            mv.digital_led.DataContext = status;
            mv.check_box_allow_status.DataContext = status;
            mv.stack_panel_sample_rate.DataContext = status;
            mv.dock_pnl_status.DataContext = status;
            mv.grid_profiles.DataContext = serialize;
            mv.stackpanel_password.DataContext = setup;
            mv.Firmware_grid.DataContext = firmware;
            mv.grid_PEQ.DataContext = peq;
            // The Packets object, shown and hidden through Debug_Win_IsChecked, binds to this view
            // model rather than to a model of its own.
            packets.DataContext = this;
            Set_DataContexts();

            // Four ticks a second; the timer is only configured here and stays stopped until init
            // is called.
            Timer.Interval = TimeSpan.FromMilliseconds(250);
            Timer.Tick += Timer_Tick;

            USB.Get_USB_Devices(LocalConstants.ZentevoVendorID, LocalConstants.HID_ProductID);
            // This first check leaves Last_Connection at NONE, the starting value of
            // current_device, and sets the status label.
            Check_Connected();
        }

        /// <summary>
        /// Points the delay and mute controls at the current models; a settings file replaces
        /// both.
        /// </summary>
        internal void Set_DataContexts()
        {
            mv.Delay_Grid.DataContext = delay_eight;
            mv.grp_box_delay_units.DataContext = delay_eight;
            mv.grid_output_phase.DataContext = delay_eight;
            mv.grp_bx_mutes.DataContext = mutes;
        }

        public Connected_Device_Enum Connected_Device
        {
            get { return current_device; }
            set
            {
                // The old value is saved before the new one is stored, and the label and change
                // notice follow on every set, whether or not the device changed.
                Last_Connection = current_device;
                current_device = value;
                switch (value)
                {
                    case Connected_Device_Enum.PS8: Status_Message("USB Connected", Brushes.LawnGreen); break;
                    case Connected_Device_Enum.BOOTLOADER: Status_Message("Bootloader Connected", Brushes.Orange); break;
                    default: Status_Message("Not connected", Brushes.Red); break;
                }
                OnPropertyChanged("Connected_Device");
            }
        }

        public Connected_Device_Enum Check_Connected()
        {
            // The PS8 product ID is tried first, so when both IDs are present the unit counts as
            // PS8, not bootloader.
            if (USB.Find_PID(LocalConstants.ZentevoVendorID, LocalConstants.HID_ProductID))
                Connected_Device = Connected_Device_Enum.PS8;
            else if (USB.Find_PID(LocalConstants.ZentevoVendorID, LocalConstants.bootloaderProductID))
                Connected_Device = Connected_Device_Enum.BOOTLOADER;
            else
                Connected_Device = Connected_Device_Enum.NONE;
            return current_device;
        }

        public void Status_Message(string message, Brush brush = null)
        {
            mv.label_status.Content = message;
            // A null or omitted brush gives white text.
            mv.label_status.Foreground = brush ?? Brushes.White;
        }

        public void init()
        {
            Timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (Disable_Timer)
                return;

            // Status is refreshed on every tick whatever the device; only the dirty check below
            // needs a PS8 and Allow_Status.
            status.Update_Status();
            if (current_device == Connected_Device_Enum.PS8 && status.Allow_Status)
                Utils.Get_Dirty(true);

            // Open meters are read one after another on the dispatcher thread: with all three open
            // that is three write-and-read pairs every 250 ms.
            for (int which = 0; which != meters.Length; which++)
                if (meters[which] != null)
                    Read_Meter(which);
        }

        /// <summary>
        /// Asks the unit for one meter block, [0, 0xA5, 0xE3, meter, checksum], and sets each bar
        /// from the answer.
        /// </summary>
        private void Read_Meter(int which)
        {
            // Only bytes 0 to 4 are set; the other 60 stay zero.
            byte[] send_val = new byte[65];

            send_val[0] = 0;
            send_val[1] = 0xA5;
            send_val[2] = Constants.CMD_READ_METERS;
            send_val[3] = (byte)which;
            send_val[4] = Utils.CalcChecksum(send_val, 4);

            // A failed write or a missing reply leaves the bars as they were; the next tick simply
            // asks again.
            if (USB.Write(ref send_val) == false)
                return;
            byte[] report = USB.Read();
            if (report == null)
                return;

            SingleMeter meter = meters[which];
            // The meter data is taken from offset 3 of the reply, then each channel from 0 to
            // Channels - 1 gets its dB_raw value.
            meter.GetData(report, 3);
            for (int i = 0; i != meter.Channels; i++)
                meter.vu1.updateMeter(i, meter.dB_raw[i]);
        }

        /// <summary>
        /// Mutes one output on the unit at once, leaving the stored mask alone, and sends the
        /// stored mask again after ms milliseconds.
        /// </summary>
        public void Timer_Mute(int channel, int ms)
        {
            if (!enable_timer_mute)
                return;

            // Example: with _mute 0b0000_0001 and channel 2, the mask 0b0000_0101 is passed on, so
            // outputs already muted stay muted.
            mutes.mute((byte)(mutes._mute | (1 << channel)), false, true, true);

            // Each call gets its own one-shot timer, so overlapping calls each resend the stored
            // mask when their own delay ends.
            DispatcherTimer unmute = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            unmute.Tick += (s, e) =>
            {
                // Stopping first keeps the timer from firing again after every further interval.
                unmute.Stop();
                mutes.Update(true);
            };
            unmute.Start();
        }

        public string Debug_TextViewer
        {
            get { return _debug_textviewer; }
            set
            {
                _debug_textviewer = value;
                OnPropertyChanged("Debug_TextViewer");
            }
        }

        public bool Debug_Win_IsChecked
        {
            get { return _debug_win_ischecked; }
            set
            {
                _debug_win_ischecked = value;
                if (value)
                    packets.Show();
                else
                    packets.Hide();
                OnPropertyChanged("Debug_Win_IsChecked");
            }
        }

        /// <summary>
        /// Refreshes the delay, mute, crossover and EQ bindings without sending anything.
        /// </summary>
        public void UpdateAll()
        {
            delay_eight.Update(false);
            mutes.Update(false);
            foreach (ucCrossover crossover in crossovers)
                crossover.Update();
            peq.UpdateBands();
        }

        public void Update_parametric_controls()
        {
            peq.UpdateBands();
        }

        public bool Show_Plot
        {
            get { return _show_plot; }
            set
            {
                _show_plot = value;
                // The setting follows every set, including one that finds the window already in
                // the wanted state.
                Settings.Default.Show_Plot = value;
                if (value && plot_window == null)
                {
                    // Each output label's Content is cast to string, so content of another type
                    // throws; the names are read once, when the window opens.
                    string[] names = { (string)mv.lbl_output_1.Content, (string)mv.lbl_output_2.Content, (string)mv.lbl_output_3.Content,
                                       (string)mv.lbl_output_4.Content, (string)mv.lbl_output_5.Content, (string)mv.lbl_output_6.Content,
                                       (string)mv.lbl_output_7.Content, (string)mv.lbl_output_8.Content };
                    plot_window = new PlotWindow(ref names, this);
                    // Closing the window clears plot_window so the next true opens a new one;
                    // _show_plot and the setting keep their value.
                    plot_window.Closed += (s, e) => plot_window = null;
                    plot_window.Show();
                    ComputeResponse.UpDatePlot();
                }
                else if (!value && plot_window != null)
                {
                    // Close raises Closed, and the handler above sets plot_window back to null.
                    plot_window.Close();
                }
                OnPropertyChanged("Show_Plot");
            }
        }

        public bool Show_Input_Meter
        {
            // The getters read the slot, so they turn false only once CloseMeter has cleared it,
            // not when Close is called.
            get { return meters[0] != null; }
            set { Show_Meter(0, value); }
        }

        public bool Show_Internal_Meter
        {
            get { return meters[1] != null; }
            set { Show_Meter(1, value); }
        }

        public bool Show_Output_Meter
        {
            get { return meters[2] != null; }
            set { Show_Meter(2, value); }
        }

        /// <summary>
        /// Opens meter 0 (input, six bars), 1 (internal) or 2 (output), or closes it; the timer
        /// reads every open one.
        /// </summary>
        private void Show_Meter(int which, bool show)
        {
            if (show && meters[which] == null)
            {
                // which == 0 is true only for the input meter; the title comes from meter_titles
                // at the same index.
                meters[which] = new SingleMeter(this, which == 0, which) { Title = meter_titles[which] };
                meters[which].Show();
            }
            else if (!show && meters[which] != null)
            {
                meters[which].Close();
            }
            // Raised on every call, even when the window was already in the asked state, so a
            // toggle that disagrees is reset to the getter.
            OnPropertyChanged(meter_properties[which]);
        }

        /// <summary>
        /// Called by a meter window once it has closed: it is no longer read and its toggle is
        /// unticked.
        /// </summary>
        public void CloseMeter(int which)
        {
            // With the slot null, Timer_Tick stops reading this meter and the next Show_ true
            // opens a fresh window.
            meters[which] = null;
            OnPropertyChanged(meter_properties[which]);
        }

        public void Execute_Close_All_Meters_Commands(object obj)
        {
            // Each slot is checked just before its own Close, so a window that calls CloseMeter
            // while closing changes only a slot the loop has passed.
            for (int which = 0; which != meters.Length; which++)
                if (meters[which] != null)
                    meters[which].Close();
        }

        void Execute_Mute_All_Command(object obj)
        {
            mutes.Execute_Mute_All_Command(true);
        }

        void Execute_PSC_Uploader(object obj)
        {
            // Each click opens a new uploader window on the same Firmware model.
            new PSC_Uploader(firmware).Show();
        }
    }
}
