// Stand-in for the SciChart WPF charting library (not available here): only the members this program uses; it draws nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace SciChart.Data.Model
{
    [TypeConverter(typeof(DoubleRangeConverter))]
    public class DoubleRange
    {
        public DoubleRange(double min, double max) { Min = min; Max = max; }
        public double Min { get; set; }
        public double Max { get; set; }
    }

    /// <summary>Parses "min, max" (invariant culture), as used by XAML attributes.</summary>
    public class DoubleRangeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string s)
            {
                string[] parts = s.Split(',');
                return new DoubleRange(double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                                       double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}

namespace SciChart.Charting.Model.DataSeries
{
    public interface IPointMetadata { }

    public interface IDataSeries
    {
        string SeriesName { get; set; }
        int Count { get; }
        void Clear();
    }

    public interface IXyDataSeries<TX, TY> : IDataSeries
    {
        IList<TX> XValues { get; }
        IList<TY> YValues { get; }
        void Append(TX[] x, TY[] y);
    }

    /// <summary>Keeps its points in two lists; Append and Clear lock the series.</summary>
    public class XyDataSeries<TX, TY> : IXyDataSeries<TX, TY>
    {
        private readonly List<TX> _x;
        private readonly List<TY> _y;

        public XyDataSeries() : this(0) { }
        public XyDataSeries(int capacity)
        {
            _x = new List<TX>(capacity);
            _y = new List<TY>(capacity);
        }

        public string SeriesName { get; set; }
        public IList<TX> XValues { get { return _x; } }
        public IList<TY> YValues { get { return _y; } }
        public int Count { get { lock (this) return _x.Count; } }

        /// <summary>
        /// Appending raises no change event in this stub, so nothing hears of new points;
        /// SciChart's series raises DataSeriesChanged.
        /// </summary>
        public void Append(TX[] x, TY[] y)
        {
            if (x.Length != y.Length)
                throw new ArgumentException("x and y must have the same length");
            lock (this)
            {
                _x.AddRange(x);
                _y.AddRange(y);
            }
        }

        public void Clear()
        {
            lock (this)
            {
                _x.Clear();
                _y.Clear();
            }
        }
    }
}
