/*
 * Fixed tick positions for a logarithmic frequency axis that runs from 10 to 20000. The major
 * ticks follow a 1-2-5 pattern in each decade. The minor ticks fill the gaps between them. Neither
 * method reads the axis parameters, so zooming or resizing never moves or adds ticks.
 */
using System.Collections.Generic;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Numerics.TickProviders;

namespace DSP8_50_MVVM.Plot
{
    public class PlotTickProvider : TickProvider<double>
    {
        /// <summary>
        /// Returns eleven values: 10, 20, 50 and so on up to 20000. The last one matches the top of
        /// the default X range in PlotWindowViewModel.
        /// </summary>
        public override IList<double> GetMajorTicks(IAxisParams axis)
        {
            List<double> list = new List<double>();
            list.Add(10);
            list.Add(20);
            list.Add(50);
            list.Add(100);
            list.Add(200);
            list.Add(500);
            list.Add(1000);
            list.Add(2000);
            list.Add(5000);
            list.Add(10000);
            list.Add(20000);

            return list;
        }

        /// <summary>
        /// Gives intermediate marks in each decade but none at a major tick. For example, 30 and 40
        /// fill the gap from 20 to 50, and 12000 to 18000 fill the gap above 10000.
        /// </summary>
        public override IList<double> GetMinorTicks(IAxisParams axis)
        {
            List<double> list = new List<double>();
            list.Add(12);
            list.Add(14);
            list.Add(16);
            list.Add(18);
            list.Add(30);
            list.Add(40);
            list.Add(60);
            list.Add(70);
            list.Add(80);
            list.Add(90);
            list.Add(120);
            list.Add(140);
            list.Add(160);
            list.Add(180);
            list.Add(300);
            list.Add(400);
            list.Add(600);
            list.Add(700);
            list.Add(800);
            list.Add(900);
            list.Add(1200);
            list.Add(1400);
            list.Add(1600);
            list.Add(1800);
            list.Add(3000);
            list.Add(4000);
            list.Add(6000);
            list.Add(7000);
            list.Add(8000);
            list.Add(9000);
            list.Add(12000);
            list.Add(14000);
            list.Add(16000);
            list.Add(18000);

            return list;
        }
    }
}
