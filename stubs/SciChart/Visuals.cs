// Stand-in for the SciChart WPF charting library (not available here): only the members this program uses; it draws nothing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.RenderableSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ChartModifiers")]

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// Holds series, axes and modifier as logical children (so they inherit DataContext and
    /// their bindings work); renders nothing.
    /// </summary>
    public class SciChartSurface : Control
    {
        private readonly ObservableCollection<IRenderableSeries> _series = new ObservableCollection<IRenderableSeries>();
        private readonly List<object> _children = new List<object>();
        private AxisBase _xAxis, _yAxis;
        private ChartModifierBase _modifier;

        public SciChartSurface()
        {
            _series.CollectionChanged += OnSeriesChanged;
        }

        /// <summary>
        /// RenderableSeries has no setter here, so XAML can only fill the surface's own collection;
        /// in SciChart it is a settable dependency property.
        /// </summary>
        public ObservableCollection<IRenderableSeries> RenderableSeries { get { return _series; } }
        /// <summary>
        /// XAxis, YAxis and ChartModifier are plain properties here, so a binding cannot target
        /// them and a change raises no notice; in SciChart they are dependency properties.
        /// </summary>
        public AxisBase XAxis { get { return _xAxis; } set { Swap(_xAxis, value); _xAxis = value; } }
        public AxisBase YAxis { get { return _yAxis; } set { Swap(_yAxis, value); _yAxis = value; } }
        public ChartModifierBase ChartModifier { get { return _modifier; } set { Swap(_modifier, value); _modifier = value; } }

        protected override IEnumerator LogicalChildren { get { return _children.GetEnumerator(); } }

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (object old in _children.ToArray())
                if (old is IRenderableSeries && !_series.Contains((IRenderableSeries)old)) Swap(old, null);
            foreach (object s in _series) Swap(null, s);
        }

        private void Swap(object oldChild, object newChild)
        {
            if (oldChild != null && _children.Remove(oldChild)) RemoveLogicalChild(oldChild);
            if (newChild != null && !_children.Contains(newChild)) { _children.Add(newChild); AddLogicalChild(newChild); }
        }
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
    }

    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(
            nameof(DataSeries), typeof(IDataSeries), typeof(BaseRenderableSeries));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Color), typeof(BaseRenderableSeries));
        public static readonly DependencyProperty PaletteProviderProperty = DependencyProperty.Register(
            nameof(PaletteProvider), typeof(IPaletteProviderBase), typeof(BaseRenderableSeries));

        public IDataSeries DataSeries
        {
            get { return (IDataSeries)GetValue(DataSeriesProperty); }
            set { SetValue(DataSeriesProperty, value); }
        }

        public Color Stroke
        {
            get { return (Color)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public IPaletteProviderBase PaletteProvider
        {
            get { return (IPaletteProviderBase)GetValue(PaletteProviderProperty); }
            set { SetValue(PaletteProviderProperty, value); }
        }
    }

    public class FastLineRenderableSeries : BaseRenderableSeries { }

    public class FastColumnRenderableSeries : BaseRenderableSeries { }
}

namespace SciChart.Charting.Visuals.PaletteProviders
{
    public interface IPaletteProviderBase
    {
        void OnBeginSeriesDraw(IRenderableSeries rSeries);
    }

    public interface IPaletteProvider : IPaletteProviderBase
    {
        Color? GetColor(IRenderableSeries series, double xValue, double yValue);
        Color? OverrideColor(IRenderableSeries series, double xValue, double yValue, double zValue);
        Color? OverrideColor(IRenderableSeries series, double xValue, double openValue, double highValue, double lowValue, double closeValue);
    }

    public interface IStrokePaletteProvider : IPaletteProviderBase
    {
        Color? OverrideStrokeColor(IRenderableSeries rSeries, int index, IPointMetadata metadata);
    }

    public interface IFillPaletteProvider : IPaletteProviderBase
    {
        Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata);
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public abstract class ChartModifierBase : FrameworkElement { }

    public class RolloverModifier : ChartModifierBase { }
}
