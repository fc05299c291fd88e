/*
 * Holds one output channel's high-pass and low-pass crossover settings for the XAML bindings, and
 * keeps the unit and the plotted curve in step with them. A change through any of the eight
 * properties recomputes only that side's curve through Crossover_Response, then sends both sides
 * in one report, so the unit always gets the whole block. Set_Block works the other way: it loads
 * a block read from the unit into the fields, refreshes the bindings and recomputes both curves
 * without sending. The channel given to the constructor decides which curve is computed and which
 * channel byte is sent.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.Model;

namespace DSP8_50_MVVM.Controls
{
    /// <summary>
    /// High pass and low pass crossover of one output channel. Each change recomputes that curve
    /// and sends the whole crossover block (CMD_CROSSOVER_W) to the unit.
    /// </summary>
    public partial class ucCrossover : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Output channel index fixed at construction; it picks the curve Crossover_Response
        /// computes and is sent as byte 3 of every report.
        /// </summary>
        private readonly int channel;

        /// <summary>
        /// These defaults hold until Set_Block loads the unit's values or a binding writes a
        /// property.
        /// </summary>
        private string hp_type = "Butterworth";
        private Crossover_Response.Slopes hp_slope = Crossover_Response.Slopes.ALL_PASS;
        private double hp_frequency = 20;
        private double hp_q = 0.707;

        private string lp_type = "Butterworth";
        private Crossover_Response.Slopes lp_slope = Crossover_Response.Slopes.ALL_PASS;
        private double lp_frequency = 20000;
        private double lp_q = 0.707;

        public ucCrossover(int _channel)
        {
            channel = _channel;
            InitializeComponent();
            // The XAML binds to this control's own properties and lists, not to a separate view
            // model.
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The order matters: a type goes to the unit as its index in this array and comes back by
        /// the same index, so adding or reordering entries changes the byte values the unit sees.
        /// </summary>
        public string[] Types { get; } = { "Variable-Q", "Butterworth", "Bessel", "Linkwitz-Riley", "Chebychev" };

        /// <summary>
        /// All Slopes values in ascending order of their underlying value, as items for the slope
        /// lists.
        /// </summary>
        public Array Slopes { get; } = Enum.GetValues(typeof(Crossover_Response.Slopes));

        // Typed Enum because Crossover_Response is internal and cannot appear in a public signature.

        public string HP_Type
        {
            get { return hp_type; }
            set
            {
                hp_type = value;
                OnPropertyChanged("HP_Type");
                Update_HP();
            }
        }

        public Enum HP_Slope
        {
            get { return hp_slope; }
            set
            {
                // The unboxing cast throws InvalidCastException for an Enum of any other type, so
                // the binding must hand back an item taken from Slopes.
                hp_slope = (Crossover_Response.Slopes)value;
                OnPropertyChanged("HP_Slope");
                Update_HP();
            }
        }

        public double HP_Frequency
        {
            get { return hp_frequency; }
            set
            {
                hp_frequency = value;
                OnPropertyChanged("HP_Frequency");
                Update_HP();
            }
        }

        public double HP_Q
        {
            get { return hp_q; }
            set
            {
                hp_q = value;
                OnPropertyChanged("HP_Q");
                Update_HP();
            }
        }

        public string LP_Type
        {
            get { return lp_type; }
            set
            {
                lp_type = value;
                OnPropertyChanged("LP_Type");
                Update_LP();
            }
        }

        public Enum LP_Slope
        {
            get { return lp_slope; }
            set
            {
                lp_slope = (Crossover_Response.Slopes)value;
                OnPropertyChanged("LP_Slope");
                Update_LP();
            }
        }

        public double LP_Frequency
        {
            get { return lp_frequency; }
            set
            {
                lp_frequency = value;
                OnPropertyChanged("LP_Frequency");
                Update_LP();
            }
        }

        public double LP_Q
        {
            get { return lp_q; }
            set
            {
                lp_q = value;
                OnPropertyChanged("LP_Q");
                Update_LP();
            }
        }

        /// <summary>
        /// Only the high-pass curve is recomputed here, but Send still packs the low-pass values
        /// too.
        /// </summary>
        private void Update_HP()
        {
            Crossover_Response.Compute_HP_Crossover_Gains(channel, hp_frequency, hp_slope, hp_type, hp_q);
            Send();
        }

        private void Update_LP()
        {
            Crossover_Response.Compute_LP_Crossover_Gains(channel, lp_frequency, lp_slope, lp_type, lp_q);
            Send();
        }

        /// <summary>
        /// Report [0, 0xA5, CMD_CROSSOVER_W, channel, block, checksum]. The block at index 4 is HP
        /// frequency (4..7), slope (8), type (9), Q (10..13), then LP frequency (14..17), slope (18),
        /// type (19), Q (20..23); floats are big-endian, the type is its index in Types. The
        /// checksum of bytes 0..23 is at 24.
        /// </summary>
        internal bool Send()
        {
            byte[] report = new byte[65];

            report[0] = 0;
            report[1] = Constants.CMD_START;
            report[2] = Constants.CMD_CROSSOVER_W;
            report[3] = (byte)channel;

            Utils.Double_To_Bytes(hp_frequency).CopyTo(report, 4);
            report[8] = (byte)hp_slope;
            // A type missing from Types gives IndexOf -1, which the byte cast turns into 255;
            // Set_Block then keeps its old type when it reads that byte.
            report[9] = (byte)Array.IndexOf(Types, hp_type);
            Utils.Double_To_Bytes(hp_q).CopyTo(report, 10);

            Utils.Double_To_Bytes(lp_frequency).CopyTo(report, 14);
            report[18] = (byte)lp_slope;
            report[19] = (byte)Array.IndexOf(Types, lp_type);
            Utils.Double_To_Bytes(lp_q).CopyTo(report, 20);

            report[24] = Utils.CalcChecksum(report, 24);

            // False means the write failed; otherwise the result is whether the unit's
            // acknowledgement was OK.
            if (USB.Write(ref report) == false)
                return false;
            return USB.GetAck() == USB.Errors.OK;
        }

        /// <summary>
        /// Takes the unit's answer [0, 0xA5, CMD_CROSSOVER_R, length, block] with the block at
        /// index 4 in the layout of Send. The values are stored and both curves recomputed; nothing
        /// is sent. A type byte beyond Types keeps the old type.
        /// </summary>
        internal void Set_Block(byte[] report)
        {
            // A null report, as Dirty_Utils.Get_Block returns when its write fails, leaves every
            // value unchanged.
            if (report == null)
                return;

            // The fields are set directly, not through the properties, so loading a block does not
            // send each value straight back to the unit.
            hp_frequency = Dirty_Utils.Bytes_To_Double(report, 4);
            hp_slope = (Crossover_Response.Slopes)report[8];
            if (report[9] < Types.Length)
                hp_type = Types[report[9]];
            hp_q = Dirty_Utils.Bytes_To_Double(report, 10);

            lp_frequency = Dirty_Utils.Bytes_To_Double(report, 14);
            lp_slope = (Crossover_Response.Slopes)report[18];
            if (report[19] < Types.Length)
                lp_type = Types[report[19]];
            lp_q = Dirty_Utils.Bytes_To_Double(report, 20);

            // The bindings reread the new fields, and both curves are computed here because the
            // setters that would normally do it were bypassed.
            Update();
            Crossover_Response.Compute_HP_Crossover_Gains(channel, hp_frequency, hp_slope, hp_type, hp_q);
            Crossover_Response.Compute_LP_Crossover_Gains(channel, lp_frequency, lp_slope, lp_type, lp_q);
        }

        /// <summary>
        /// Raises PropertyChanged for all eight properties without sending or computing anything,
        /// for use after the fields change behind the setters.
        /// </summary>
        internal void Update()
        {
            OnPropertyChanged("HP_Type");
            OnPropertyChanged("HP_Slope");
            OnPropertyChanged("HP_Frequency");
            OnPropertyChanged("HP_Q");
            OnPropertyChanged("LP_Type");
            OnPropertyChanged("LP_Slope");
            OnPropertyChanged("LP_Frequency");
            OnPropertyChanged("LP_Q");
        }
    }
}
