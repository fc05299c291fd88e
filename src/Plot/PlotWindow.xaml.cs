/*
 * Floating window that hosts the response chart. The constructor builds the PlotWindowViewModel
 * from the channel names, then adds a PlotControl bound to that view model. It restores the saved
 * position and size, and keeps the control's height matched to the window. On close, it stores the
 * geometry and tells the main view model that the plot is no longer shown.
 */
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;
using SciChart.Charting;
using DSP8_50_MVVM.Plot.Controls;

namespace DSP8_50_MVVM.Plot
{
    public partial class PlotWindow : Window
    {
        public ViewModel.MainViewModel main_vm;
        public PlotWindowViewModel vm;
        public Controls.PlotControl uc = new Controls.PlotControl();

        /// <summary>
        /// channel_names is passed straight to PlotWindowViewModel, which reads eight entries from
        /// it.
        /// </summary>
        public PlotWindow(ref string[] channel_names, ViewModel.MainViewModel _main_vm)
        {
            vm = new PlotWindowViewModel(channel_names, this);
            main_vm = _main_vm;

            InitializeComponent();


            // The saved geometry is used only when the monitor count equals the stored
            // Screen_Count, so a position saved under a different display layout is not reused.
            if (System.Windows.Forms.Screen.AllScreens.Length == Properties.Settings.Default.Screen_Count)
            {
                this.Left = Properties.Settings.Default.Plot_Location.X;
                this.Top = Properties.Settings.Default.Plot_Location.Y;
                this.Height = Properties.Settings.Default.Plot_Size.Height;
                this.Width = Properties.Settings.Default.Plot_Size.Width;
            }

            // Starting height; Window_SizeChanged replaces it on every resize.
            uc.Height = 440;
            stack_panel_plot.Children.Add(uc);
            uc.DataContext = vm;

        }

        public void uncheck_Main()
        {
            main_vm.Show_Plot = false;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Window w = (Window)sender;
            // Leaves 35 units of the window height for the title bar and borders.
            uc.Height = w.Height - 35;

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Properties.Settings.Default.Plot_Location = new System.Drawing.Point((int)Left, (int)Top);
            Properties.Settings.Default.Plot_Size = new Size(this.Width, this.Height);
            // This writes the backing field instead of the Show_Plot setter, then raises the
            // change notification by hand so the main window's toggle updates.
            main_vm._show_plot = false;
            main_vm.OnPropertyChanged("Show_Plot");
            Properties.Settings.Default.Save();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            uc.Focus();
        }
    }
}
