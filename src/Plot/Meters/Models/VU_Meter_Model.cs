/*
 * Holds an x-axis title string for binding and raises a property-changed notification named
 * "XAxis_Title" on every set, even when the value is unchanged.
 */
using DSP8_50_MVVM.Helper;
using SciChart.Charting.Visuals.Axes;
using System.Windows;

namespace DSP8_50_MVVM.Plot.Meters.Models
{
    public class VU_Meter_Model : NotifyObjectBase
    {
        #region =Properties=

        private string _xaxis_title;
        #endregion

        public string XAxis_Title
        {
            get { return _xaxis_title; }
            set
            {
                _xaxis_title = value;
                OnPropertyChanged("XAxis_Title");
            }
        }
    }
}
