using System.Windows;

namespace DSP8_50_MVVM.Windows
{
    /// <summary>
    /// Shows the six timing rows of Performance; its DataContext is set by the opener.
    /// </summary>
    public partial class Performance_Win : Window
    {
        public Performance_Win()
        {
            InitializeComponent();
        }
    }
}
