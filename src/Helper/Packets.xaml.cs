/*
 * A window tied to the main view model. When the user tries to close it, the close is cancelled,
 * so the window stays open and only the view model's debug-window flag is unchecked. myClose sets
 * reallyClose first, so the same Closing handler then lets the window close.
 */
using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.ViewModel;
using System.ComponentModel;
using System.Windows;

namespace DSP8_50_MVVM.Helper
{
    /// <summary>
    /// Interaction logic for Packets.xaml
    /// </summary>
    public partial class Packets : Window
    {
        private MainViewModel win;
        private bool reallyClose = false;

        public Packets(MainViewModel _win)
        {
            win = _win;
            InitializeComponent();
        }


        private void Window_Closing(object sender, CancelEventArgs e)
        {
            win.Debug_Win_IsChecked = false;
            if (!reallyClose)
            {
                e.Cancel = true;
            }
        }

        internal void myClose()
        {
            reallyClose = true;
            Close();
        }
    }
}
