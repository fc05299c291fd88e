/*
 * A window that hosts one VuMeter control and turns blocks of device meter words into calibrated
 * levels. The constructor sizes the per-channel arrays for 6 or 8 channels, creates the VuMeter,
 * and restores the window size and position from one of three settings groups chosen by
 * whichMeter. Window_Closed writes those settings back, saves them and asks the view model to
 * close that meter. GetData decodes a big-endian block, converts each channel word to dB with the
 * method chosen by type, then applies that type's gain and offset. The results are kept in dB_raw
 * and dB.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DSP8_50_MVVM.Plot.Meters
{
    /// <summary>
    /// Interaction logic for SingleMeter.xaml
    /// </summary>
    public partial class SingleMeter : Window
    {
        /// <summary>
        /// The meter type selects both the conversion used in GetData and the gain and offset pair
        /// used in GetMeterCal.
        /// </summary>
        public enum MeterType
        {
            RMS = 0,
            PEAK = 1,
            RMS_HOLD = 2,
            PEAK_HOLD = 3
        }

        public VuMeter vu1;
        ViewModel.MainViewModel vm;

        bool _six_meters;
        int _whichMeter;

        /// <summary>
        /// dB_raw holds uncalibrated dB per channel, dB holds the values after gain and offset, and
        /// ms holds the decoded words; all three are sized to Channels in the constructor.
        /// </summary>
        internal double[] dB_raw;
        double[] dB;
        uint[] ms;

        public MeterType type { get; set; }
        public int Channels { get; set; }

        #region Constructor
        public SingleMeter(ViewModel.MainViewModel _vm, bool showSixMeters, int whichMeter)
        {
            // Default calibration uses gain 2 and offset 108 for every type except peak hold,
            // whose offset is 102; for example, a raw peak of -20 dB becomes -20 * 2 + 108 = 68.
            RMSOffset = 108.0;
            RMSGain = 2.0;
            PeakOffset = 108.0;
            PeakGain = 2.0;
            RMSHoldOffset = 108.0;
            RMSHoldGain = 2.0;
            PeakHoldOffset = 102.0;
            PeakHoldGain = 2.0;
            type = MeterType.PEAK;
            vm = _vm;
            _six_meters = showSixMeters;
            // The channel count also sets how many per-channel words GetData reads from each
            // block.
            Channels = showSixMeters ? 6 : 8;
            dB_raw = new double[Channels];
            dB = new double[Channels];
            ms = new uint[Channels];

            _whichMeter = whichMeter;

            // The meter is created before InitializeComponent, but it is added afterwards because
            // stack_panel_meters exists only once the XAML has loaded.
            vu1 = new VuMeter(showSixMeters);

            InitializeComponent();

            this.stack_panel_meters.Children.Add(vu1);

            // whichMeter values 0, 1 and 2 select the input, internal and output settings; any
            // other value keeps the size and position from the XAML.
            switch (whichMeter)
            {
                case 0:
                    Height = Properties.Settings.Default.InputMeterSize.Height;
                    Width = Properties.Settings.Default.InputMeterSize.Width;
                    Left = Properties.Settings.Default.InputMeterLocation.X;
                    Top = Properties.Settings.Default.InputMeterLocation.Y;
                    break;

                case 1:
                    Height = Properties.Settings.Default.InternalMeterSize.Height;
                    Width = Properties.Settings.Default.InternalMeterSize.Width;
                    Left = Properties.Settings.Default.InternalMeterLocation.X;
                    Top = Properties.Settings.Default.InternalMeterLocation.Y;
                    break;

                case 2:
                    Height = Properties.Settings.Default.OutputMeterSize.Height;
                    Width = Properties.Settings.Default.OutputMeterSize.Width;
                    Left = Properties.Settings.Default.OutputMeterLocation.X;
                    Top = Properties.Settings.Default.OutputMeterLocation.Y;
                    break;
            }
        }
        #endregion

        #region Meter Calibration Properties

        public double RMSOffset { get; set; }
        public double RMSGain { get; set; }
        public double PeakOffset { get; set; }
        public double PeakGain { get; set; }
        public double RMSHoldOffset { get; set; }
        public double RMSHoldGain { get; set; }
        public double PeakHoldOffset { get; set; }
        public double PeakHoldGain { get; set; }

        #endregion

        #region GetData and associated Conversion Methods
        /// <summary>
        /// The buffer must hold at least 16 + 4 * Channels bytes from index, or Array.Reverse
        /// throws. The bytes are reversed in place, so the caller's buffer is left changed, and a
        /// second pass over the same bytes would flip them back.
        /// </summary>
        internal void GetData(byte[] data, int index)
        {
            int i;
            int ptr = index;

            // Each reverse-then-read step turns a big-endian 32-bit word into host order on a
            // little-endian machine; these first four steps move ptr past a 16-byte header.
            Array.Reverse(data, ptr, 4);
            System.BitConverter.ToUInt32(data, ptr);
            ptr += 4;

            Array.Reverse(data, ptr, 4);
            System.BitConverter.ToUInt32(data, ptr);
            ptr += 4;

            Array.Reverse(data, ptr, 4);
            System.BitConverter.ToUInt32(data, ptr);
            ptr += 4;

            Array.Reverse(data, ptr, 4);
            System.BitConverter.ToUInt32(data, ptr);
            ptr += 4;

            i = 0;
            // Channel words start 16 bytes after index, 4 bytes each; with 8 channels this reads
            // bytes index+16 through index+47.
            while (i != Channels)
            {
                Array.Reverse(data, ptr, 4);
                ms[i] = System.BitConverter.ToUInt32(data, ptr);
                ptr += 4;
                i++;
            }

            i = 0;
            while (i != Channels)
            {
                switch (type)
                {
                    case MeterType.RMS:
                        dB_raw[i] = crunchMs(ms[i]);
                        break;

                    case MeterType.PEAK:
                        dB_raw[i] = crunchPk(ms[i]);
                        break;

                    case MeterType.RMS_HOLD:
                        dB_raw[i] = crunchMs_Hold(ms[i]);
                        break;

                    case MeterType.PEAK_HOLD:
                        dB_raw[i] = crunchPk_Hold(ms[i]);
                        break;
                }
                // Calibration reads type again, so the conversion and the gain and offset applied
                // to a channel come from the same type unless type changes between these two
                // calls.
                this.dB[i] = this.GetMeterCal(this.dB_raw[i]);
                i++;
            }
        }

        /// <summary>
        /// Converts a fixed-point word with m fractional bits to a double. The word is first cast
        /// to int, so values of 2^31 and above become negative. When n is 1 it divides by 2^m − 1,
        /// so the largest positive word maps to exactly 1.0; for example, 1073741824 with m = 31
        /// gives about 0.5.
        /// </summary>
        private double QToDecimal(uint uiD, uint n, uint m)
        {
            int iD = (int)uiD;
            if (n == 1)
                return iD / (Math.Pow(2.0, m) - 1.0);
            else
                return iD / Math.Pow(2.0, m);
        }

        /// <summary>
        /// Treats the value as a power (mean square), so it uses 10·log10; for example, mu = 0.01
        /// gives -20 dB. Values at or below 1e-12, including negatives from the signed cast, report
        /// -100 and so avoid a log of zero.
        /// </summary>
        private double crunchMs(uint ui_ms)
        {
            double db;
            double mu = QToDecimal(ui_ms, 1, 31);
            if (mu > 1e-12)
                db = 10.0 * Math.Log10(mu);
            else
                db = -100.0;

            return db;
        }

        /// <summary>
        /// Treats the value as an amplitude, so it uses 20·log10; for example, 0.5 gives about
        /// -6.02 dB. The 1e-6 threshold is the amplitude match of the 1e-12 power threshold, and
        /// values below it report -100.
        /// </summary>
        public double crunchPk(uint ui_pk)
        {
            double db;
            double pk = QToDecimal(ui_pk, 1, 31);
            if (pk > 1e-6)
                db = 20.0 * Math.Log10(pk);
            else
                db = -100.0;

            return db;
        }

        /// <summary>
        /// Converts a mean-square hold word the same way as crunchMs.
        /// </summary>
        public double crunchMs_Hold(uint ui_ms_hold)
        {
            double db;
            double mh = QToDecimal(ui_ms_hold, 1, 31);

            if (mh > 1e-12)
                db = 10.0 * Math.Log10(mh);
            else
                db = -100.0;

            return db;
        }

        /// <summary>
        /// Converts a peak hold word the same way as crunchPk.
        /// </summary>
        public double crunchPk_Hold(uint ui_pk_hold) 
        {
            double db;
            double pkh = QToDecimal(ui_pk_hold, 1, 31);
            if (pkh > 1.0e-6)
                db = 20.0 * Math.Log10(pkh);
            else
                db = -100.0;

            return db;
        }
        #endregion

        #region Meter Calibration Method
        private double GetMeterCal(double raw)
        {
            // These defaults apply only when type holds a value outside the four named members,
            // which is possible through a cast.
            double offset = 100.0;
            double gain = 2.0;

            switch (type)
            {
                case MeterType.RMS:
                    offset = RMSOffset;
                    gain = RMSGain;
                    break;

                case MeterType.PEAK:
                    offset = PeakOffset;
                    gain = PeakGain;
                    break;

                case MeterType.RMS_HOLD:
                    offset = RMSHoldOffset;
                    gain = RMSHoldGain;
                    break;

                case MeterType.PEAK_HOLD:
                    offset = PeakHoldOffset;
                    gain = PeakHoldGain;
                    break;
            }
            // Maps raw dB linearly: with the RMS defaults, the -100 floor gives -92 and 0 dB gives
            // 108.
            return raw * gain + offset;
        }
        #endregion

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Window w = sender as Window;
            
            // With a 300-wide window, the six-meter layout gives 300 * 1.33 - 42 = 357, and the
            // eight-meter layout gives 275.
            if (_six_meters)
                vu1.Width = w.Width * (1.33) -42;
            else
                vu1.Width = w.Width * (1.0) - 25;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            switch (_whichMeter)
            {
                case 0:
                    Properties.Settings.Default.InputMeterSize = new Size(this.Width, this.Height);
                    Properties.Settings.Default.InputMeterLocation = new Point(Left, Top);
                    break;

                case 1:
                    Properties.Settings.Default.InternalMeterSize = new Size(this.Width, this.Height);
                    Properties.Settings.Default.InternalMeterLocation = new Point(Left, Top);
                    break;

                case 2:
                    Properties.Settings.Default.OutputMeterSize = new Size(this.Width, this.Height);
                    Properties.Settings.Default.OutputMeterLocation = new Point(Left, Top);
                    break;
            }

            // Settings are saved for every close; for a whichMeter outside 0 to 2, nothing has
            // been changed before saving, yet CloseMeter is still called.
            Properties.Settings.Default.Save();
            vm.CloseMeter(_whichMeter);
        }
    }
}
