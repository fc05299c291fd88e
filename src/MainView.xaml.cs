/*
 * Code-behind for the main WPF window. The constructor refuses to run a second copy, restores the
 * saved window position when the monitor count still matches, hands this window to static helpers
 * and builds the view model. Window_Loaded then enables USB, turns status polling on or off by
 * device type, opens any settings file passed in and calls vm.init. Window_Closing shuts down the
 * log, USB, packets, meters and plot window, then saves the screen count and window location. The
 * other handlers record which control last took keyboard focus in each tab and turn arrow keys
 * into focus moves between neighbouring sliders, stopping at the first and last slider of each
 * group.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DSP8_50_MVVM.Controls;
using DSP8_50_MVVM.Model;
using DSP8_50_MVVM.Themes;
using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.ViewModel;
using DSP8_50_MVVM.DataModel;
using DSP8_50_MVVM.Windows;
using LedControl;



namespace DSP8_50_MVVM
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>

    public partial class MainView : Window
    {
        public MainViewModel vm;
        ThemeManager manager = new ThemeManager("DSP8_50_MVVM");
        public Performance performance = new Performance();
        /// <summary>
        /// Shows the debug and test tabs when true and collapses them when false. The constructor
        /// passes Debugger.IsAttached, and the See-What checkbox passes the opposite of its checked
        /// state.
        /// </summary>
        private void ShowDebuggerItems(bool show)
        {
            if (show)
            {
                tabItem_debug.Visibility = Visibility.Visible;
                tabitem_test.Visibility = Visibility.Visible;
            }
            else
            {
                tabItem_debug.Visibility = Visibility.Collapsed;
                tabitem_test.Visibility = Visibility.Collapsed;
            }
        }

        private Performance_Win performance_win;
        /// <summary>
        /// Each field holds the element that last got keyboard focus in one tab. The
        /// PreviewGotKeyboardFocus handlers write them and the matching PreviewKeyDown handlers
        /// read them. peq_control and delay_control take any element, while output_control and
        /// input_control only ever take sliders.
        /// </summary>
        private object peq_control;
        private object delay_control;
        private object output_control;
        private object input_control;

        /// <summary>
        /// Set only when a second instance is found. The constructor returns before vm is created,
        /// so Window_Closing must skip all shutdown and saving on that path.
        /// </summary>
        private bool close_without_save = false;
        /// <summary>
        /// Uid of the third-octave slider that last got focus, or -1 until one has.
        /// </summary>
        private int last_slider = -1;
        public MainView()
        {
            InitializeComponent();

            // Counts running processes named after the entry assembly's file. This process is one
            // of them, so any count above one means another copy is already running.
            if (Process.GetProcessesByName(
                System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)).Count() > 1)
            {
                MessageBox.Show("There is already another instance running", "Notice");
                close_without_save = true;
                Close();
                return;
            }
            // The saved position is reused only when the monitor count equals the one stored on
            // close. Otherwise the window opens at (20,20), so it cannot be placed on a monitor
            // that is no longer attached.
            if (System.Windows.Forms.Screen.AllScreens.Length != Properties.Settings.Default.Screen_Count)
            {
                Left = 20;
                Top = 20;
            }
            else
            {
                Left = Properties.Settings.Default.App_Location.X;
                Top = Properties.Settings.Default.App_Location.Y;
            }
            
            // Static helpers get a reference to this window here. Utils.vm can only be set once
            // the view model exists.
            Utils.mainview = this;
            ComputeResponse.main_View = this;
            PEQ_Response.main_View = this;
            manager.SetTheme("expressiondark");
            
            vm = new MainViewModel(this);
            Utils.vm = vm;
            ShowDebuggerItems(Debugger.IsAttached);
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (close_without_save)
            {
                return;
            }
            // The log is written and closed first, then USB, packets, meters and the plot window
            // are shut down, and the settings are saved last.
            Utils.Write_Log_file("Closing Error Log", false);

            if (Utils.log_file_stream !=  null)
            {
                Utils.log_file_stream.Close();
            }
           
            USB.Close();

            vm.packets.myClose();
            vm.Execute_Close_All_Meters_Commands(null);
            
            if (vm.plot_window != null)
            {
                
                vm.plot_window.Close();
            }
            
            // The screen count is stored with the location so that the next start can tell whether
            // the location still applies.
            Properties.Settings.Default.Screen_Count= System.Windows.Forms.Screen.AllScreens.Length;
            // The casts truncate any fractional Left or Top value.
            Properties.Settings.Default.App_Location = new System.Drawing.Point((int)Left, (int)Top);
            Properties.Settings.Default.Save();
        }

        private void chk_Test_Click(object sender, RoutedEventArgs e)
        {
            // Checking the box opens a Performance_Win bound to the shared performance object and
            // labels its six timing slots. Unchecking closes that window and drops the reference.
            if (((CheckBox)sender).IsChecked == true)
            {
                performance_win = new Performance_Win();
                performance_win.DataContext = performance;
                performance_win.Show();
                performance.Description_0 = "Plot summation";
                performance.Description_1 = "InvalidatePlot()";
                performance.Description_2 = "EQ Transfer";
                performance.Description_3 = "Crossover Transfer";
                performance.Description_4 = "Crossover Gains";
                performance.Description_5 = "ValidatePlot() Elapsed";

            }
            else
            {
                performance_win.Close();
                performance_win = null;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the window at least 250 high. Above that, each of the eight crossover controls
            // gets the window height minus 200; for example, a 700 window gives 500 per control.
            if (Height > 250)
            {
                vm.ucCrossover_ch_1.Height = Height - 200;
                vm.ucCrossover_ch_2.Height = Height - 200;
                vm.ucCrossover_ch_3.Height = Height - 200;
                vm.ucCrossover_ch_4.Height = Height - 200;
                vm.ucCrossover_ch_5.Height = Height - 200;
                vm.ucCrossover_ch_6.Height = Height - 200;
                vm.ucCrossover_ch_7.Height = Height - 200;
                vm.ucCrossover_ch_8.Height = Height - 200;
            }
            else
            {
                Height = 250;
            }
        }

        private void CheckBox_See_What_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            // When the box is checked, the debug and test tabs are hidden.
            ShowDebuggerItems(!(bool)chk.IsChecked);
        }

        private void tabitem_third_octave_eq_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // peq_control holds whatever element last took focus in this tab. Keys pressed while a
            // non-slider has focus are left to their default handling.
            if (peq_control.GetType() != typeof(Slider))
            {
                return;
            }
            Slider slider;
            try
            {
                slider = (Slider)peq_control;
            }
            catch
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Left:
                    // The key is marked handled before the end check, so an arrow key never
                    // changes the slider's value, even at peq_slider_0 or peq_slider_30 where
                    // focus stays put.
                    e.Handled = true;
                    if (slider == peq_slider_0)
                    {
                        return;
                    }
                    int index = int.Parse(slider.Uid);
                    slider.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));

                    break;
                case Key.Right:
                    e.Handled = true;
                    if (slider == peq_slider_30)
                    {
                        return;
                    }
                    index = int.Parse(slider.Uid);
                    slider.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                    break;
            } 
        }

        private void tabitem_third_octave_eq_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Stores every newly focused element, not only sliders. last_slider is updated only
            // for sliders, and their Uid must parse as an integer.
            peq_control = e.NewFocus;
            if (peq_control.GetType().ToString() != "System.Windows.Controls.Slider")
            {
                return;
            }

            Slider slider = (Slider)peq_control;
            int index = int.Parse(slider.Uid);
            last_slider = index;
        }

        private void tabItem_Output_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (output_control == null)
            { return; }

            if (output_control.GetType().ToString() != "System.Windows.Controls.Slider")
            { return; }
            Slider slider;
            try
            {
                slider = (Slider)output_control;
            }
            catch
            {
                return;
            }
            // The four fader sliders are excluded, so Up and Down keep their default behaviour and
            // change the fader value.
            if ((slider == slider_Fader_left_right)||(slider == slider_Fader_front_rear)||(slider == slider_Fader_center)||(slider == slider_Fader_bass))
            { return; }
          

            
            // Up and Down walk the output trim sliders. slider_ouput_trim_0 is the top end and
            // slider_ouput_trim_7 is the bottom end.
            switch (e.Key)
            {
                case Key.Up:
                    e.Handled = true;
                    if (slider == slider_ouput_trim_0)
                    {
                        return;
                    }
                    slider.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));

                    break;
                case Key.Down:
                    e.Handled = true;
                    if (slider == slider_ouput_trim_7)
                    {
                        return;
                    }
                    slider.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));

                    break;

            }
        }

        private void tabItem_Output_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only sliders are stored. When focus moves to another kind of control, the previous
            // slider stays the target.
            if (e.NewFocus.GetType().ToString() == "System.Windows.Controls.Slider")
            {
                output_control = e.NewFocus;
            }

        }

        private void tabitem_delay_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Slider slider;
            try
            {
                // delay_control can be any focused element. If it is not a slider, the cast fails
                // and the key gets default handling.
                slider = (Slider)delay_control;
            }
            catch
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Up:
                    // Up and Down walk the channel delay sliders, from slider_Delay_CH1 at the top
                    // to slider_Delay_CH8 at the bottom.
                    e.Handled = true;
                    if (slider == slider_Delay_CH1)
                    {
                        return;
                    }
                    slider.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));

                    break;
                case Key.Down:
                    e.Handled = true;
                    if (slider == slider_Delay_CH8)
                    {
                        return;
                    }
                    slider.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));

                    break;

            }
        }

        private void tabitem_delay_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            delay_control = e.NewFocus;
        }

        private void tabitem_inputs_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (input_control == null)
            { return; }

            if (input_control.GetType().ToString() != "System.Windows.Controls.Slider")
            { return; }
            Slider slider;
            try
            {
                slider = (Slider)input_control;
            }
            catch
            {
                return;
            }



            switch (e.Key)
            {
                // Up and Down walk the input sliders, from slider_input_0 to slider_input_5.
                case Key.Up:
                    e.Handled = true;
                    if (slider == slider_input_0)
                    {
                        return;
                    }
                    slider.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    break;
                case Key.Down:
                    e.Handled = true;
                    if (slider == slider_input_5)
                    {
                        return;
                    }
                    slider.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    break;

            }
        }

        private void tabitem_inputs_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus.GetType().ToString() == "System.Windows.Controls.Slider")
            {
                input_control = e.NewFocus;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The plot is reopened only when it was saved as shown. A false setting leaves
            // vm.Show_Plot unchanged.
            if(Properties.Settings.Default.Show_Plot)
            {
                vm.Show_Plot = true;
            }

            USB.Enabled = true;
            // Status polling is allowed only when the connected device is a PS8, and it is updated
            // at once in that case.
            if (vm.current_device == MainViewModel.Connected_Device_Enum.PS8)
            {
                vm.status.Allow_Status = true;
                vm.status.Update_Status();
            }
            else
            {
                vm.status.Allow_Status = false;
            }

            USB.Flush();

            // A settings file stored in the application properties is opened before vm.init runs.
            // LastFile is set to it so the open dialog starts from that file.
            if(Application.Current.Properties["Settings_File"] != null)
            {
                string filename = Application.Current.Properties["Settings_File"].ToString();
                vm.serialize.OpenZipSettingsFromDisk(filename);
                Properties.Settings.Default.LastFile= filename;// make sure the file for open dialog box matches this command line file
                
            }
             vm.init();
            Utils.GetVersion();
        }

        private void peq_slider_GotFocus(object sender, RoutedEventArgs e)
        {
            Slider s = (Slider)sender;
            // If the Uid does not parse, index stays 0, and the slider is reported to vm.peq as
            // slider 0.
            int.TryParse(s.Uid, out int index );
            vm.peq.Slider_got_focus(index,true);
        }
    }
}
