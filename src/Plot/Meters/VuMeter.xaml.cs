/*
 * A control that draws up to eight level bars, each made of unit-height columns placed at x = -60,
 * -59 and so on, one column per level step. In six-meter mode the last two bars are hidden and
 * never updated. On load the bars get random levels. SetMeters sets every visible bar to one
 * level. incMeter and Test_Timer_Elapsed sweep the bars up and down using per-meter steps and one
 * shared direction flag. The double overload of updateMeter turns dB into a column count.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Data.Model;
using SciChart.Charting.Model;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;

namespace DSP8_50_MVVM.Plot.Meters
{
    /// <summary>
    /// Interaction logic for VuMeter.xaml
    /// </summary>
    public partial class VuMeter : UserControl
    {
        bool _six_meters;
        Random rnd = new Random();

        /// <summary>
        /// The direction flag is shared by all meters, so whichever meter first passes an end
        /// reverses the sweep for every meter.
        /// </summary>
        bool direction = true;
        object thisLock = new object();

        /// <summary>
        /// The constructor sets the steps to 1 through 8 for meters 0 through 7; every last_val
        /// starts at 0.
        /// </summary>
        int[] increment = new int[8];
        int[] last_val = new int[8];

        #region Constructor

        public VuMeter(bool sixMeters = true)
        {
            _six_meters = sixMeters;
            InitializeComponent();

            if (sixMeters == true)
            {
                VU_6.Visibility = Visibility.Hidden;
                VU_7.Visibility = Visibility.Hidden;
            }

            // rnd.Next excludes its upper bound, so meters 0 and 7 get 0 to 64 columns and the
            // others get 5 to 61.
            this.Loaded += (s, e) =>
            {
                updateMeter(0, rnd.Next(0, 65));
                updateMeter(1, rnd.Next(5, 62));
                updateMeter(2, rnd.Next(5, 62));
                updateMeter(3, rnd.Next(5, 62));
                updateMeter(4, rnd.Next(5, 62));
                updateMeter(5, rnd.Next(5, 62));
                if (_six_meters == false)
                {
                    updateMeter(6, rnd.Next(5, 62));
                    updateMeter(7, rnd.Next(0, 65));
                }
            };

            for (int x = 0; x != 8; x++)
                this.increment[x] = x + 1;

        }
        #endregion

        public void SetMeters(int val)
        {
            updateMeter(0, val);
            updateMeter(1, val);
            updateMeter(2, val);
            updateMeter(3, val);
            updateMeter(4, val);
            updateMeter(5, val);
            if (_six_meters == false)
            {
                updateMeter(6, val);
                updateMeter(7, val);
            }
        }

        /// <summary>
        /// Draws the current value, then steps it. A value above 65 is reset to 64 and the
        /// direction flips; for example, meter 7 with step 8 draws 64, moves to 72, and is set back
        /// to 64.
        /// </summary>
        private void incMeter(int meter)
        {
            if (direction)
            {
                updateMeter(meter, last_val[meter]);
                last_val[meter] += increment[meter];
                if (last_val[meter] > 65)
                {
                    last_val[meter] = 64;
                    direction = false;
                }
            }
            else
            {
                updateMeter(meter, last_val[meter]);
                last_val[meter] -= increment[meter];
                if (last_val[meter] < 0)
                {
                    last_val[meter] = 0;
                    direction = true;
                }
            }
        }

        private void Test_Timer_Elapsed(object sender, EventArgs e)
        {
            incMeter(0);
            incMeter(1);
            incMeter(2);
            incMeter(3);
            incMeter(4);
            incMeter(5);
            if (_six_meters == false)
            {
                incMeter(6);
                incMeter(7);
            }

        }

        /// <summary>
        /// Clamps below at -65 dB, adds 65 and truncates: -20.7 gives 44 columns and -70 gives 0.
        /// There is no upper clamp, so +10 dB gives 75 columns.
        /// </summary>
        internal void updateMeter(int meter, double dB)
        {

            double scaleFactor = 0.0;
            double db = dB;

            db = Math.Max(db, -65.0);

            scaleFactor = 65 + db;

            int val = (int)scaleFactor;

            updateMeter(meter, val);
        }




        internal void updateMeter(int meter, int points)
        {
            // A count of 1 is drawn as empty, so a visible bar always has at least two columns. A
            // negative count throws when the arrays are created.
            points = (points == 1) ? 0 : points;

            // Each call builds a new series rather than editing the old one. Column i sits at x =
            // -60 + i, which is what VuPaletteProvider colours by. For meter numbers outside 0 to
            // 7 the series is built and then dropped.
            var dataSeries = new XyDataSeries<double, double>(0);
            double[] x = new double[points];
            double[] y = new double[points];

            for (int i = 0; i != points; i++)
            {
                x[i] = -60 + i;
                y[i] = 1;
            }

            dataSeries.Append(x, y);

            switch (meter)
            {
                case 0:
                    columnSeries0.DataSeries = dataSeries;
                    break;

                case 1:
                    columnSeries1.DataSeries = dataSeries;
                    break;

                case 2:
                    columnSeries2.DataSeries = dataSeries;
                    break;

                case 3:
                    columnSeries3.DataSeries = dataSeries;
                    break;

                case 4:
                    columnSeries4.DataSeries = dataSeries;
                    break;

                case 5:
                    columnSeries5.DataSeries = dataSeries;
                    break;

                case 6:
                    columnSeries6.DataSeries = dataSeries;
                    break;

                case 7:
                    columnSeries7.DataSeries = dataSeries;
                    break;


            }



        }
    }
}
