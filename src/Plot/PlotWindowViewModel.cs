/*
 * View model for the eight-trace frequency response chart. The constructor preloads every series
 * with PLOT_POINTS points on a log-spaced grid from 10 to 20000, all at y = 0. Callers then supply
 * real data through the DataSeries properties. ChartMin and ChartMax clamp the limits the user
 * enters and rebuild YVisibleRange from them. Colours are read from the user settings each time
 * they are requested, so Update_Colors only has to raise notifications. A debug path (UpdateData)
 * redraws two test sine traces and counts frames for the FPS display.
 */
using System;
using System.Linq;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using SciChart.Charting.Model.DataSeries;
using System.Windows;
using SciChart.Charting.Numerics.TickProviders;
using System.Windows.Media;
using System.Windows.Controls;
using SciChart.Charting.Visuals;

namespace DSP8_50_MVVM.Plot
{
    public class PlotWindowViewModel : Helper.NotifyObjectBase
    {
        public ITickProvider AxisTickProvider { get; private set; }
        public YAxisLabelProvider y_AxisLabelProvider { get; set; }
        PlotWindow pw;
        private DoubleRange _xVisibleRange;
        private DoubleRange _yVisibleRange;
        /// <summary>
        /// These defaults match the initial YVisibleRange of -15 to 15.
        /// </summary>
        private double _chartmin = -15;
        private double _chartmax = 15;
        private IXyDataSeries<double, double> _series0;
        private IXyDataSeries<double, double> _series1;
        private IXyDataSeries<double, double> _series2;
        private IXyDataSeries<double, double> _series3;
        private IXyDataSeries<double, double> _series4;
        private IXyDataSeries<double, double> _series5;
        private IXyDataSeries<double, double> _series6;
        private IXyDataSeries<double, double> _series7;
        private bool _show_yvalues;
        /// <summary>
        /// A width of 0 collapses the Y-value column; Show_YVals sets it to 165.
        /// </summary>
        private GridLength _gridLength= new GridLength(0.0);
        private int _frame_count;
        private double _fps;
        /// <summary>
        /// This is the divisor for the debug sine sweep. It starts at 30, and increment starts
        /// false, so the first sweep goes downward.
        /// </summary>
        private double div = 30;
        private bool increment;
        public bool _run = false;
        private System.Windows.Media.ColorConverter cc = new System.Windows.Media.ColorConverter(); 

        public PlotWindowViewModel(string[] channel_names, PlotWindow _pw)
        {
            pw = _pw;                                                           // Handle to plot window.
            AxisTickProvider = new PlotTickProvider();
            y_AxisLabelProvider = new YAxisLabelProvider();

            XVisibleRange = new DoubleRange(10.0, 20000.0);
            YVisibleRange = new DoubleRange(-15.0, 15.0);
            // channel_names must hold at least eight entries, or the constructor throws an
            // IndexOutOfRangeException.
            _series0 = new XyDataSeries<double, double>() { SeriesName = channel_names[0]};
            _series1 = new XyDataSeries<double, double>() { SeriesName = channel_names[1]};
            _series2 = new XyDataSeries<double, double>() { SeriesName = channel_names[2]};
            _series3 = new XyDataSeries<double, double>() { SeriesName = channel_names[3]};
            _series4 = new XyDataSeries<double, double>() { SeriesName = channel_names[4]};
            _series5 = new XyDataSeries<double, double>() { SeriesName = channel_names[5]};
            _series6 = new XyDataSeries<double, double>() { SeriesName = channel_names[6]};
            _series7 = new XyDataSeries<double, double>() { SeriesName = channel_names[7]};

            double[] x = new double[Helper.Constants.PLOT_POINTS];
            double[] y = new double[Helper.Constants.PLOT_POINTS];

            // 3.30103 is log10(2000), so x goes from 10 up to 10 × 2000. The point halfway along
            // the index range gets 10 × 10^1.65, about 447.
            for (int i = 0; i != Helper.Constants.PLOT_POINTS; i++)
            {
                // The grid of ComputeResponse.frequencies: 10 at i = 0 up to 20000 at the last point.
                x[i] = 10 * Math.Pow(10, i * 3.30103 / (Helper.Constants.PLOT_POINTS - 1));
            }

            this._series0.Append(x, y);
            this._series1.Append(x, y);
            this._series2.Append(x, y);
            this._series3.Append(x, y);
            this._series4.Append(x, y);
            this._series5.Append(x, y);
            this._series6.Append(x, y);
            this._series7.Append(x, y);

            Show_YVals = true;
        }

        public void Update_Colors()
        {
            // Raises Series_Color_1 to Series_Color_8 so the bindings read the current settings
            // again.
            for (int i = 0; i != 8; i++)
            {
                OnPropertyChanged("Series_Color_" + (i + 1));
            }
        }

        public bool Show_YVals
        {
            get { return _show_yvalues; }

            set
            {
                _show_yvalues = value;
                // 165 is the width of the column that shows Y values.
                _gridLength = value ? new GridLength(165.0) : new GridLength(0.0);
                OnPropertyChanged("GridLength_show_yvalues");
            }
        }

        public GridLength GridLength_show_yvalues                 // Used to show/hide grid with Y values.
        {
            get { return _gridLength; }
        }

        public double ChartMin
        {
            set
            {
                // ChartMin is clamped to the range -100 to -15. For example, -200 becomes -100 and
                // -5 becomes -15. Because ChartMax is never below 0, the Y range always has min
                // less than max.
                value = Math.Max(-100.0, value);
                this._chartmin = Math.Min(-15.0, value);
                YVisibleRange = new DoubleRange(_chartmin, _chartmax);
                OnPropertyChanged("ChartMin");
            }
            get {  return _chartmin; }
        }

        public double ChartMax
        {
            set
            {
                // ChartMax is clamped to the range 0 to 30. For example, 45 becomes 30 and -3
                // becomes 0.
                value = Math.Max(0.0, value);
                _chartmax = Math.Min(30.0, value);
                YVisibleRange = new DoubleRange(_chartmin, _chartmax);
                OnPropertyChanged("ChartMax");
            }
            get { return _chartmax; }
        }

        #region                                                     // Frames Per Second Counter.

        /// <summary>
        /// FPS is set to the number of frames counted since the previous tick, and the counter
        /// starts again from zero.
        /// </summary>
        private void _frame_Timer_Tick(object sender, EventArgs e)
        {
            this.FPS = _frame_count;
            _frame_count = 0;
        }

        /// <summary>
        /// System.Timers.Timer can raise Elapsed on a thread-pool thread. That is why UpdateData
        /// takes a lock on this.
        /// </summary>
        private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            UpdateData();
        }

        public double FPS
        {
            get { return _fps; }
            set
            {
                _fps = value;
                OnPropertyChanged("FPS");
            }
        }

        #endregion


        #region                                          // DEBUG only.


        /// <summary>
        /// Only series 0 and 1 are cleared and refilled; the other six keep their data. Both traces
        /// use the same log frequency grid. y is 14.8·sin(i/div) and z is 14.8·sin(2i/div), so the
        /// peaks stay inside the default ±15 range.
        /// </summary>
        private void UpdateData()
        {
            lock (this)
            {
                this._frame_count++;
                _series0.Clear();
                _series1.Clear();

                double[] x = new double[Helper.Constants.PLOT_POINTS];
                double[] y = new double[Helper.Constants.PLOT_POINTS];
                double[] z = new double[Helper.Constants.PLOT_POINTS];
                int i;
                if (increment)
                {
                    for (i = 0; i != Helper.Constants.PLOT_POINTS; i++)
                    {
                        x[i] = 10 * Math.Pow(10, i * 3.30103 / (Helper.Constants.PLOT_POINTS - 1));
                        y[i] = 14.8 * Math.Sin(i / div);
                        z[i] = 14.8 * Math.Sin(2 * i / div);
                    }

                    // div is changed after the arrays are filled, so the new value applies on the
                    // next call. Going down, div steps by 0.5 from 30 to 1.5. The next call sees
                    // div < 2 and reverses without changing div. Going up, div climbs to 30.5, and
                    // then the sweep turns back down.
                    if (div > 30.0)
                    {
                        increment = false;
                    }
                    else
                    {
                        div = div + 0.5;
                    }
                }
                else
                {
                    for (i = Helper.Constants.PLOT_POINTS - 1; i >= 0; i--)
                    {
                        x[i] = 10 * Math.Pow(10, i * 3.30103 / (Helper.Constants.PLOT_POINTS - 1));
                        y[i] = 14.8 * Math.Sin(i / div);
                        z[i] = 14.8 * Math.Sin(2 * i / div);
                    }

                    if (div < 2.0)
                    {
                        increment = true;
                    }
                    else
                    {
                        div = div - 0.5;
                    }
                }

                // These fixed names replace the channel names given to the constructor.
                DataSeries0.SeriesName = "Plot 1";
                DataSeries1.SeriesName = "Plot 2";
                DataSeries0.Append(x, y);
                DataSeries1.Append(x, z);
            }
        }

        /// <summary>
        /// Run only stores the flag and raises a notification; nothing here starts or stops
        /// anything.
        /// </summary>
        public bool Run
        {
            get { return _run; }
            set
            {
                _run = value;
                OnPropertyChanged("Run");
            }
        }

        #endregion

        #region                     // Colors
        public Color Series_Color_1
        {
            // Each read converts the stored brush string again. A setting that is not a valid
            // colour string makes ConvertFrom throw.
            get { return (Color)cc.ConvertFrom(Properties.Settings.Default.Output_1_Brush); }
        }

        public Color Series_Color_2
        {
            get { return (Color)cc.ConvertFrom(Properties.Settings.Default.Output_2_Brush); }
        }

        public Color Series_Color_3
        {
            get { return (Color)cc.ConvertFrom(Properties.Settings.Default.Output_3_Brush); }
        }

        public Color Series_Color_4
        {
            get { return (Color)cc.ConvertFrom(Properties.Settings.Default.Output_4_Brush); }
        }

        public Color Series_Color_5
        {
            get { return (Color)cc.ConvertFrom(Properties.Settings.Default.Output_5_Brush); }
        }

        public Color Series_Color_6
        {
            get { return (Color)cc.ConvertFrom(Properties.Settings.Default.Output_6_Brush); }
        }

        public Color Series_Color_7
        {
            get { return (Color)cc.ConvertFrom(Properties.Settings.Default.Output_7_Brush); }
        }

        public Color Series_Color_8
        {
            get { return (Color)cc.ConvertFrom(Properties.Settings.Default.Output_8_Brush); }
        }
        #endregion
        #region Bindable Properties

        /// <summary>
        /// Gets or sets the XAxis VisibleRange
        /// </summary>
        public DoubleRange XVisibleRange 
        {
            get { return _xVisibleRange; } 
            // The setter raises a notification even when the new range equals the old one.
            set { _xVisibleRange = value; OnPropertyChanged("XVisibleRange"); } 
        }

        /// <summary>
        /// Gets or sets the YAxis VisibleRange
        /// </summary>
        public DoubleRange YVisibleRange
        {
            get { return _yVisibleRange; }
            set { _yVisibleRange = value; OnPropertyChanged("YVisibleRange"); }
        }


        /// <summary>
        /// The Chart Data, a collection of x,y values.
        /// </summary>
        public IXyDataSeries<double, double> DataSeries0 
        { 
            // Setting a new series replaces the instance the chart is bound to. Clearing and
            // appending, as UpdateData does, changes the same instance instead.
            get { return _series0; } 
            set 
            { 
                _series0 = value; 
                OnPropertyChanged("DataSeries0"); 
            } 
        }

        public IXyDataSeries<double, double> DataSeries1
        {
            get { return _series1; }
            set
            {
                _series1 = value;
                OnPropertyChanged("DataSeries1");
            }
        }

        public IXyDataSeries<double, double> DataSeries2
        {
            get { return _series2; }
            set
            {
                _series2 = value;
                OnPropertyChanged("DataSeries2");
            }
        }

        public IXyDataSeries<double, double> DataSeries3
        {
            get { return _series3; }
            set
            {
                _series3 = value;
                OnPropertyChanged("DataSeries3");
            }
        }

        public IXyDataSeries<double, double> DataSeries4
        {
            get { return _series4; }
            set
            {
                _series4 = value;
                OnPropertyChanged("DataSeries4");
            }
        }

        public IXyDataSeries<double, double> DataSeries5
        {
            get { return _series5; }
            set
            {
                _series5 = value;
                OnPropertyChanged("DataSeries5");
            }
        }

        public IXyDataSeries<double, double> DataSeries6
        {
            get { return _series6; }
            set
            {
                _series6 = value;
                OnPropertyChanged("DataSeries6");
            }
        }

        public IXyDataSeries<double, double> DataSeries7
        {
            get { return _series7; }
            set
            {
                _series7 = value;
                OnPropertyChanged("DataSeries7");
            }
        }
        #endregion

    }

    #region Custom Axis Label Providers

    /// <summary>
    /// Frequency labels. Cursor labels keep one decimal and use "k" for values of 1000 and up; axis
    /// labels round to a whole number and use "K". For example, 12000 gives "12.0k" and "12K", and
    /// 500 gives "500.0" and "500".
    /// </summary>
    public class XAxisLabelProvider : LabelProviderBase
    {
        public override string FormatCursorLabel(IComparable dataValue)
        {
            double x = Convert.ToDouble(dataValue);

            if (x >= 1000)
            {
                return string.Format("{0:f1}k", x / 1000);
            }
            else
            {
                return string.Format("{0:f1}", x);
            }
        }

        public override string FormatLabel(IComparable dataValue)
        {
            double x = Convert.ToDouble(dataValue);

            if (x >= 1000)
            {
                return string.Format("{0:f0}K", x / 1000);
            }
            else
            {
                return x.ToString("f0");
            }
        }
    }

    /// <summary>
    /// Both the cursor label and the axis label are rounded to a whole number, so -7.6 is shown as
    /// "-8".
    /// </summary>
    public class YAxisLabelProvider : LabelProviderBase
    {
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return Convert.ToDouble(dataValue).ToString("F0");
        }

        public override string FormatLabel(IComparable dataValue)
        {
            return Convert.ToDouble(dataValue).ToString("F0");
        }
    }
    #endregion
}
