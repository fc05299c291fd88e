// Stand-in for the SciChart WPF charting library (not available here): only the members this program uses; it draws nothing.
using System;
using System.Collections.Generic;
using System.Windows;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    public enum AxisAlignment { Default, Left, Right, Top, Bottom }

    public interface IAxisParams
    {
        DoubleRange VisibleRange { get; }
    }

    public abstract class AxisBase : FrameworkElement, IAxisParams
    {
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            nameof(VisibleRange), typeof(DoubleRange), typeof(AxisBase));
        public static readonly DependencyProperty TickProviderProperty = DependencyProperty.Register(
            nameof(TickProvider), typeof(ITickProvider), typeof(AxisBase));
        public static readonly DependencyProperty LabelProviderProperty = DependencyProperty.Register(
            nameof(LabelProvider), typeof(ILabelProvider), typeof(AxisBase));

        public DoubleRange VisibleRange
        {
            get { return (DoubleRange)GetValue(VisibleRangeProperty); }
            set { SetValue(VisibleRangeProperty, value); }
        }

        public ITickProvider TickProvider
        {
            get { return (ITickProvider)GetValue(TickProviderProperty); }
            set { SetValue(TickProviderProperty, value); }
        }

        public ILabelProvider LabelProvider
        {
            get { return (ILabelProvider)GetValue(LabelProviderProperty); }
            set { SetValue(LabelProviderProperty, value); }
        }

        /// <summary>
        /// AxisAlignment and AxisTitle are plain CLR properties here, so they cannot be bound or
        /// styled; SciChart declares both as dependency properties.
        /// </summary>
        public AxisAlignment AxisAlignment { get; set; }
        public string AxisTitle { get; set; }
    }

    public class NumericAxis : AxisBase { }

    public class LogarithmicNumericAxis : NumericAxis
    {
        public double LogarithmicBase { get; set; } = 10.0;
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    public interface ILabelProvider
    {
        string FormatLabel(IComparable dataValue);
        string FormatCursorLabel(IComparable dataValue);
    }

    // No WPF base: usable without WPF.
    public abstract class LabelProviderBase : ILabelProvider
    {
        public virtual string FormatLabel(IComparable dataValue) { return dataValue?.ToString(); }
        public virtual string FormatCursorLabel(IComparable dataValue) { return FormatLabel(dataValue); }
    }
}

namespace SciChart.Charting.Numerics.TickProviders
{
    public interface ITickProvider { }

    public abstract class TickProvider<T> : ITickProvider
    {
        public abstract IList<T> GetMajorTicks(SciChart.Charting.Visuals.Axes.IAxisParams axis);
        public abstract IList<T> GetMinorTicks(SciChart.Charting.Visuals.Axes.IAxisParams axis);
    }
}
