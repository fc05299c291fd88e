/*
 * WPF user control whose content is defined entirely in its XAML markup.
 */
using SciChart.Charting.Visuals;
using System.Windows.Controls;

namespace DSP8_50_MVVM.Plot.Controls {
    public partial class PlotControl : UserControl {
        public PlotControl() {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
