/*
 * A SciChart palette provider that colours every point green, whatever its series or values.
 */
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;

namespace DSP8_50_MVVM.Plot
{
    public class CursorPaletteProvider : IPaletteProvider
    {

        /// <summary>
        /// Returns the same colour for every point; the series and values are ignored.
        /// </summary>
        public Color? GetColor(IRenderableSeries series, double xValue, double yValue)
        {
            return Colors.Green;
        }

        /// <summary>
        /// Nothing needs to be set up before a draw because the colour never changes.
        /// </summary>
        public void OnBeginSeriesDraw(IRenderableSeries rSeries)
        {
        }

        public Color? OverrideColor(IRenderableSeries series, double xValue, double yValue, double zValue)
        {
            return Colors.Green;
        }

        public Color? OverrideColor(IRenderableSeries series, double xValue, double openValue, double highValue, double lowValue, double closeValue)
        {
            return Colors.Green;
        }
    }
}
