/*
 * Colours each bar column by its x value in fixed bands, and formats chart axis and cursor labels.
 */
using Microsoft.Win32;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Windows;
using System.Windows.Media;

namespace DSP8_50_MVVM.Plot.Meters
{
    public class VuPaletteProvider : IStrokePaletteProvider, IFillPaletteProvider
    {
        private XyDataSeries<double, double> _theSourceData;

        /// <summary>
        /// Caches the data series before drawing, because both overrides read its x values. This
        /// requires the series to be an XyDataSeries&lt;double, double&gt;, or the cast throws.
        /// </summary>
        public void OnBeginSeriesDraw(IRenderableSeries series)
        {
            _theSourceData = (XyDataSeries<double, double>)series.DataSeries;
        }

        public Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            // With x = -60 + i, columns 0 to 19 are green, 20 to 29 blue, 30 to 47 yellow, and 48
            // and above red.
            if (_theSourceData.XValues[index] < -40)
                return Brushes.Green;
            else if (_theSourceData.XValues[index] < -30)
                return Brushes.Blue;
            else if (_theSourceData.XValues[index] < -12)
                return Brushes.Yellow;
            else
                return Brushes.Red; 
        }

        /// <summary>
        /// The stroke colour uses the same bands as the fill, so each column's outline matches its
        /// fill.
        /// </summary>
        public Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            if (_theSourceData.XValues[index] < -40)
                return Colors.Green;
            else if (_theSourceData.XValues[index] < -30)
                return Colors.Blue;
            else if (_theSourceData.XValues[index] < -12)
                return Colors.Yellow;
            else
                return Colors.Red;
        }
    }

    public class YAxis_Meter_Label_Provider : SciChart.Charting.Visuals.Axes.LabelProviders.LabelProviderBase
    {
        /// <summary>
        /// Cursor labels round to the nearest integer, with halves going to the even number, while
        /// axis labels keep the full double text.
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return Convert.ToInt32(dataValue).ToString();
        }

        public override string FormatLabel(IComparable dataValue)
        {
            return Convert.ToDouble(dataValue).ToString();
        }
    }
}
