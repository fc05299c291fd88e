/*
 * Holds the delay, polarity and delay-group settings of eight outputs and sends changes to the
 * device over USB. Each delay is stored in samples in _samples and is shown to bindings as
 * DelayInUnits_0..7. The value is converted through one of five display units, chosen by the
 * mutually exclusive Delay_* flags. Writing a delay goes through Adjust_Group and Adjust, which
 * move every channel in that channel's group by the same clamped offset and send each moved
 * channel with Send. Group membership is kept in eight bool arrays indexed by channel, which
 * set_group keeps in step with GroupEnum_0..7, and SendPhase packs the eight polarity flags into
 * one byte.
 */
using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DSP8_50_MVVM.Model
{
    /// <summary>
    /// [Serializable] lets the instance state, including _samples, the group arrays and the flags,
    /// be written by a formatter; the static group list is not part of that state because static
    /// fields are not serialized.
    /// </summary>
    [Serializable()]
    public class Delay_Eight : NotifyObjectBase
    {
        /// <summary>
        /// Display unit for delays. It selects the factor used by both conversion methods and the
        /// label returned by sDelay_Units.
        /// </summary>
        private enum Delay_Units { Inches,Feet,Centimeters,Millimeters,Milliseconds,};

        private bool _delay_inches;

        /// <summary>
        /// Starts true to match delay_units starting at Milliseconds. It is internal, so other
        /// model code can set it without the side effects of the Delay_Milliseconds setter.
        /// </summary>
        internal bool _delay_milliseconds = true;


        /// <summary>
        /// Current display unit. Both conversions, sDelay_Units and every unit-dependent property
        /// read it.
        /// </summary>
        private Delay_Units delay_units = Delay_Units.Milliseconds;
        /// <summary>
        /// The five Delay_* setters act as a radio group: setting one true records its unit, clears
        /// the other four and calls UnitsUpdated so every unit-dependent value is read again.
        /// Clearing the others does not recurse, because a false value skips the if block and only
        /// stores and notifies. Setting a flag false on its own leaves delay_units unchanged.
        /// </summary>
        public bool Delay_Inches
        {
            get { return _delay_inches; }
            set
            {
                _delay_inches = value;
                if (value)
                {
                    delay_units = Delay_Units.Inches;
                    Delay_Milliseconds = false;
                    Delay_Millimeters = false;
                    Delay_Centimeters = false;
                    Delay_Feet = false;
                    this.UnitsUpdated();
                }
                OnPropertyChanged("Delay_Inches");



            }
        }



        public bool Delay_Milliseconds
        {
            get { return _delay_milliseconds; }
            set
            {
                _delay_milliseconds = value;
                if (value)
                {
                    delay_units = Delay_Units.Milliseconds;
                    // delay_units must already hold the new unit here, because bindings may read
                    // the converted values as soon as UnitsUpdated raises its events.
                    this.UnitsUpdated();
                    Delay_Inches = false;
                    Delay_Millimeters = false;
                    Delay_Centimeters = false;
                    Delay_Feet = false;

                }
                OnPropertyChanged("Delay_Milliseconds");
            }
        }

        private bool _delay_centimeters;
        public bool Delay_Centimeters
        {
            get { return _delay_centimeters; }
            set
            {
                _delay_centimeters = value;

                if (value)
                {
                    delay_units = Delay_Units.Centimeters;
                    this.UnitsUpdated();
                    Delay_Inches = false;

                    Delay_Milliseconds = false;
                    Delay_Millimeters = false;
                    Delay_Feet = false;

                }
                OnPropertyChanged("Delay_Centimeters");
            }
        }

        private bool _delay_millimeters;
        public bool Delay_Millimeters
        {
            get { return _delay_millimeters; }
            set
            {
                _delay_millimeters = value;
                if (value)
                {
                    delay_units = Delay_Units.Millimeters;
                    this.UnitsUpdated();
                    Delay_Inches = false;

                    Delay_Milliseconds = false;
                    Delay_Centimeters = false;
                    Delay_Feet = false;


                }
                OnPropertyChanged("Delay_Millimeters");
            }
        }

        private bool _delay_feet = false;
        public bool Delay_Feet
        {
            get { return _delay_feet; }
            set
            {
                _delay_feet = value;
                if (value)
                {
                    delay_units = Delay_Units.Feet;
                    this.UnitsUpdated();
                    Delay_Inches = false;
                    Delay_Milliseconds = false;
                    Delay_Centimeters = false;
                    Delay_Millimeters = false;
                }
                OnPropertyChanged("Delay_Feet");
            }
        }

    

        /// <summary>
        /// Delay per output in samples, kept as doubles so Adjust can add fractional offsets. Only
        /// these values are stored; the unit views are computed from them on each read, and they
        /// are cast to integers only when sent.
        /// </summary>
        public double[] _samples = new double[Constants.OUTPUT_CHANNELS];
        public int[] mMax = new int[Constants.OUTPUT_CHANNELS];
        private int[] address = new int[Constants.OUTPUT_CHANNELS];

        /// <summary>
        /// Multiplies a sample count by a fixed per-unit factor. For example, 480 samples in
        /// Milliseconds give 480 × 0.0208333333 ≈ 10 ms, and in Millimeters 480 × 7.145833 ≈ 3430
        /// mm. Any unit not listed falls back to the inches factor.
        /// </summary>
        private double Convert_Samples_to_Units(double val)
        {
            switch (this.delay_units)
            {

                case Delay_Units.Inches:
                    return val * 0.2813322;
                case Delay_Units.Feet:
                    return val * 0.02344435;
                case Delay_Units.Centimeters:
                    return val * 0.7145833;
                case Delay_Units.Millimeters:
                    return val * 7.145833;
                case Delay_Units.Milliseconds:
                    return val * 0.0208333333;
                default:
                    return val * 0.2813322;


            }
           
        }

        /// <summary>
        /// Inverse of Convert_Samples_to_Units: it divides by the same factor, so a value read from
        /// a DelayInUnits property and written back maps to the same sample count, up to
        /// floating-point rounding. For example, 10 ms / 0.0208333333 ≈ 480 samples.
        /// </summary>
        private double Convert_Units_to_Samples(double val)
        {
            switch (this.delay_units)
            {

                case Delay_Units.Inches:
                    return val / 0.2813322;
                case Delay_Units.Feet:
                    return val / 0.02344435;
                case Delay_Units.Centimeters:
                    return val / 0.7145833;
                case Delay_Units.Millimeters:
                    return val / 7.145833;
                case Delay_Units.Milliseconds:
                    return val / 0.0208333333;
                default:
                    return val / 0.2813322;


            }
        }
        /// <summary>
        /// Raises change events for every property whose value depends on delay_units: the slider
        /// range and step sizes, the unit label and all eight delay views. The unit setters call it
        /// after they set delay_units.
        /// </summary>
        public void UnitsUpdated()
        {
            OnPropertyChanged("Max_Delay_Units");
            OnPropertyChanged("Tick_Frequency");
            OnPropertyChanged("Small_Change");
            OnPropertyChanged("Large_Change");
            OnPropertyChanged("sDelay_Units");
            for (int i = 0; i != 8; ++i)
            {

                OnPropertyChanged("DelayInUnits_" + i.ToString());
            }
        }

        /// <summary>
        /// Short label for the selected unit. It falls back to inches in the same way as the
        /// conversions.
        /// </summary>
        public string sDelay_Units
        {
            get
            {

                switch (this.delay_units)
                {

                    case Delay_Units.Inches:
                        return "in";
                    case Delay_Units.Feet:
                        return "ft";
                    case Delay_Units.Centimeters:
                        return "cm";
                    case Delay_Units.Millimeters:
                        return "mm";
                    case Delay_Units.Milliseconds:
                        return "ms";
                    default:
                        return "in";


                }
            }
        }
        /// <summary>
        /// Largest delay in samples. Max_Delay_Units, do_group_max_min and Adjust use the same
        /// Constants.MaxDelay.
        /// </summary>
        public double Max_Delay_Samples
        {
            get
            {
                return Constants.MaxDelay;
            }
        }


        /// <summary>
        /// Refreshes only the eight delay views, for use when _samples has changed but the unit has
        /// not.
        /// </summary>
        public void Update_Delay_Properties()
        {
            for (int i = 0; i != 8; ++i)
            {
                OnPropertyChanged("DelayInUnits_" + i);
            }
        }
        /// <summary>
        /// Reads convert the stored sample count to the current unit. Writes do not change this
        /// channel alone: Adjust_Group finds the channel's group and shifts every channel in it, so
        /// writing one view can change several others.
        /// </summary>
        public double DelayInUnits_0
        {
            get
            {
                return Convert_Samples_to_Units(_samples[0]);
            }
            set
            {
                Adjust_Group(0, this.GroupEnum_0,  value); 
            }
        }
        public double DelayInUnits_1
        {
            get
            {
                return Convert_Samples_to_Units(_samples[1]);
            }
            set

            {
                Adjust_Group(1, this.GroupEnum_1,  value);
            }
        }
        public double DelayInUnits_2
        {
            get
            {
                return Convert_Samples_to_Units(_samples[2]);
            }
            set

            {
                Adjust_Group(2, this.GroupEnum_2,  value);
            }
        }
        public double DelayInUnits_3
        {
            get
            {
                return Convert_Samples_to_Units(_samples[3]);
            }
            set

            {
                Adjust_Group(3, this.GroupEnum_3,  value);
            }
        }
        public double DelayInUnits_4
        {
            get
            {
                return Convert_Samples_to_Units(_samples[4]);
            }
            set
            {
                Adjust_Group(4, this.GroupEnum_4,  value);
            }
        }
        public double DelayInUnits_5
        {
            get
            {
                return Convert_Samples_to_Units(_samples[5]);
            }
            set
            {
                Adjust_Group(5, this.GroupEnum_5, value);
            }
        }
        public double DelayInUnits_6
        {
            get
            {
                return Convert_Samples_to_Units(_samples[6]);
            }
            set
            {
                Adjust_Group(6,this.GroupEnum_6,value);
            }
        }
        public double DelayInUnits_7
        {

            get
            {
                return Convert_Samples_to_Units(_samples[7]);
            }
            set
            {

                Adjust_Group(7,this.GroupEnum_7, value);
            }
        }

        /// <summary>
        /// Computed on each read from the current unit, so it follows a unit change once
        /// UnitsUpdated raises its event.
        /// </summary>
        public double Tick_Frequency
        {


            get
            {
                return Convert_Samples_to_Units(Max_Delay_Samples) / 10.0; // divided by ten so there are 10 ticks between above and below
            }
        }

        /// <summary>
        /// Max_Delay_Units is MaxDelay times the unit factor, so dividing by MaxDelay × 2 leaves
        /// half the factor, which is half a sample in the current unit. In Milliseconds that is
        /// 0.0208333333 / 2 ≈ 0.0104 ms.
        /// </summary>
        public double Small_Change
        {


            get
            {
                return Max_Delay_Units / (Max_Delay_Samples * 2.0);
            }
            
        }

        /// <summary>
        /// One tenth of a tick, which is one hundredth of the full range in the current unit.
        /// </summary>
        public double Large_Change
        {
        get
            {
                return Tick_Frequency / 10.0;
            }
        }
        /// <summary>
        /// The full sample range expressed in the current unit. The lower end is zero, the same
        /// floor that Adjust keeps.
        /// </summary>
        public double Max_Delay_Units
        {


            get
            {
                return Convert_Samples_to_Units(Constants.MaxDelay);
            }

            
        }

    

        /// <summary>
        /// Packs the eight polarity flags into one byte, with output 0 in bit 0 and output 7 in bit
        /// 7, and sends it as command 0xCE. Returns true only when the write succeeds and the
        /// device answers with OK.
        /// </summary>
        internal bool SendPhase()
        {
            // For example, with only outputs 0 and 2 inverted the byte is 0x01 | 0x04 = 0x05.
            byte b = 0;

            b |= (byte)(_phase_out_0 == true ? 0x01 : 0x00);
            b |= (byte)(_phase_out_1 == true ? 0x02 : 0x00);
            b |= (byte)(_phase_out_2 == true ? 0x04 : 0x00);
            b |= (byte)(_phase_out_3 == true ? 0x08 : 0x00);
            b |= (byte)(_phase_out_4 == true ? 0x10 : 0x00);
            b |= (byte)(_phase_out_5 == true ? 0x20 : 0x00);
            b |= (byte)(_phase_out_6 == true ? 0x40 : 0x00);
            b |= (byte)(_phase_out_7 == true ? 0x80 : 0x00);

            // The report is 65 bytes. Byte 0 is 0, byte 1 is the 0xA5 marker, byte 2 is the
            // command, then the payload follows. The checksum is taken over every byte before it,
            // using the same layout as Send and mute.
            byte[] send_val = new byte[65];

            send_val[0] = 0;
            send_val[1] = 0xA5;
            send_val[2] = Constants.CMD_OUTPUT_INVERT;
            send_val[3] = b;
            send_val[4] = Utils.CalcChecksum(send_val, 4);

            if (USB.Write(ref send_val) == true)
            {
                if (USB.GetAck() != USB.Errors.OK)
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
            return false;

        }

        /// <summary>
        /// Raises change events for all eight PhaseOut properties. When send is true it sends the
        /// packed byte and returns the result; when send is false it returns true without touching
        /// the device.
        /// </summary>
        public bool Phase_Update(bool send = true)
        {
            for(int i = 0; i != 8; ++i)
            {
                OnPropertyChanged("PhaseOut" + i);
            }

            if (send == true)
            {
                return SendPhase();
            }
            return true;

        }

        /// <summary>
        /// Inverse of the packing in SendPhase: bit n sets output n, so 0x05 marks outputs 0 and 2.
        /// It writes the fields directly, so no change event is raised and nothing is sent; callers
        /// follow with Phase_Update to refresh the view or the device.
        /// </summary>
        public void Set_Phase(byte phase)
            {
            _phase_out_0 = (phase & 0x01) == 0x01;
            _phase_out_1 = (phase & 0x02) == 0x02;
            _phase_out_2 = (phase & 0x04) == 0x04;
            _phase_out_3 = (phase & 0x08) == 0x08;
            _phase_out_4 = (phase & 0x10) == 0x10;
            _phase_out_5 = (phase & 0x20) == 0x20;
            _phase_out_6 = (phase & 0x40) == 0x40;
            _phase_out_7 = (phase & 0x80) == 0x80;
        }


        private bool _phase_out_0;
        private bool _phase_out_1;
        private bool _phase_out_2;
        private bool _phase_out_3;
        private bool _phase_out_4;
        private bool _phase_out_5;
        private bool _phase_out_6;
        private bool _phase_out_7;
        /// <summary>
        /// Each PhaseOut setter stores its flag, notifies, and sends all eight flags together as
        /// one byte. The bool returned by SendPhase is not checked here, so a failed send still
        /// leaves the local flag changed.
        /// </summary>
        public bool PhaseOut0
        {
            get
            {
                return _phase_out_0;
            }
            set
            {
                _phase_out_0 = value;
                OnPropertyChanged("PhaseOut0");
                SendPhase();
            }
        }

        public bool PhaseOut1
        {
            get
            {
                return _phase_out_1;
            }
            set
            {
                _phase_out_1 = value;
                OnPropertyChanged("PhaseOut1");
                SendPhase();
            }
        }
        public bool PhaseOut2
        {
            get
            {
                return _phase_out_2;
            }
            set
            {
                _phase_out_2 = value;
                OnPropertyChanged("PhaseOut2");
                SendPhase();
            }
        }
        public bool PhaseOut3
        {
            get
            {
                return _phase_out_3;
            }
            set
            {
                _phase_out_3 = value;
                OnPropertyChanged("PhaseOut3");
                SendPhase();
            }
        }
        public bool PhaseOut4
        {
            get
            {
                return _phase_out_4;
            }
            set
            {
                _phase_out_4 = value;
                OnPropertyChanged("PhaseOut4");
                SendPhase();
            }
        }
        public bool PhaseOut5
        {
            get
            {
                return _phase_out_5;
            }
            set
            {
                _phase_out_5 = value;
                OnPropertyChanged("PhaseOut5");
                SendPhase();
            }
        }
        public bool PhaseOut6
        {
            get
            {
                return _phase_out_6;
            }
            set
            {
                _phase_out_6 = value;
                OnPropertyChanged("PhaseOut6");
                SendPhase();
            }
        }

        public bool PhaseOut7
        {
            get
            {
                return _phase_out_7;
            }
            set
            {
                _phase_out_7 = value;
                OnPropertyChanged("PhaseOut7");
                SendPhase();
            }
        }

        /// <summary>
        /// With update_remote true, pushes the whole state to both the device and the view; with
        /// false, refreshes only the view. Delays are sent as (int)_samples[i], which drops any
        /// fraction. With update_remote true the phase byte is sent once inside Phase_Update and
        /// again after the delays.
        /// </summary>
        internal void Update(bool update_remote)
        {
            Phase_Update(update_remote);

            for (int i = 0; i != 8; ++i)
            {

                if (update_remote == true)
                {
                    Send(i, (int)_samples[i]);
                }

                OnPropertyChanged("DelayInUnits_" + i.ToString());

            }
            if (update_remote == true)
            {
                SendPhase();
            }

        }

        /// <summary>
        /// Field initializers run before this body, so the group arrays already exist here. Each
        /// channel i starts alone in group i, which matches the group_enum_i defaults; group_enum_0
        /// gets Group_0 as the enum's default value.
        /// </summary>
        public Delay_Eight()
        {
            group_0[0] = true;
            group_1[1] = true;
            group_2[2] = true;
            group_3[3] = true;
            group_4[4] = true;
            group_5[5] = true;
            group_6[6] = true;
            group_7[7] = true;
        }


       /// <summary>
       /// group_n[c] is true when channel c belongs to group n. set_group keeps each channel in one
       /// group at a time.
       /// </summary>
       private bool[] group_0 = new bool[Constants.OUTPUT_CHANNELS];
       private bool[] group_1 = new bool[Constants.OUTPUT_CHANNELS];
       private bool[] group_2 = new bool[Constants.OUTPUT_CHANNELS];
       private bool[] group_3 = new bool[Constants.OUTPUT_CHANNELS];
       private bool[] group_4 = new bool[Constants.OUTPUT_CHANNELS];
       private bool[] group_5 = new bool[Constants.OUTPUT_CHANNELS];
       private bool[] group_6 = new bool[Constants.OUTPUT_CHANNELS];
       private bool[] group_7 = new bool[Constants.OUTPUT_CHANNELS];
       /// <summary>
       /// Replaces all eight arrays with all-false ones, so afterwards no channel belongs to any
       /// group until set_group adds it.
       /// </summary>
       private void Init_Groups()
        {
            group_0 = new bool[Constants.OUTPUT_CHANNELS];

            group_1 = new bool[Constants.OUTPUT_CHANNELS];
            group_2 = new bool[Constants.OUTPUT_CHANNELS];
            group_3 = new bool[Constants.OUTPUT_CHANNELS];
            group_4 = new bool[Constants.OUTPUT_CHANNELS];
            group_5 = new bool[Constants.OUTPUT_CHANNELS];
            group_6 = new bool[Constants.OUTPUT_CHANNELS];
            group_7 = new bool[Constants.OUTPUT_CHANNELS];

        }
        /// <summary>
        /// Removes the channel from all eight groups, then adds it to the chosen one. If clearing
        /// throws, every group array is replaced with an empty one, which also drops the
        /// memberships of the other seven channels.
        /// </summary>
        private void set_group(int channel, Group group)
        {
            if (group_0 == null)
            {
                Init_Groups();
            }
            try
            {
                group_0[channel] = false;
                group_1[channel] = false;
                group_2[channel] = false;
                group_3[channel] = false;
                group_4[channel] = false;
                group_5[channel] = false;
                group_6[channel] = false;
                group_7[channel] = false;
            }catch
            {
                Init_Groups();
            }

            // A value outside Group_0..Group_7 matches no case, leaving the channel in no group.
            switch (group)
            {

                case Group.Group_0:
                    group_0[channel] = true;
                    break;
                case Group.Group_1:
                    group_1[channel] = true;
                    break;
                case Group.Group_2:
                    group_2[channel] = true;
                    break;
                case Group.Group_3:
                    group_3[channel] = true;
                    break;
                case Group.Group_4:
                    group_4[channel] = true;
                    break;
                case Group.Group_5:
                    group_5[channel] = true;
                    break;
                case Group.Group_6:
                    group_6[channel] = true;
                    break;
                case Group.Group_7:
                    group_7[channel] = true;
                    break;

            }

        }
        /// <summary>
        /// The integer values 0..7 of these group ids index mGroup_Max and mGroup_Min in
        /// Get_Group_Min_Max.
        /// </summary>
        public enum Group { Group_0, Group_1, Group_2, Group_3, Group_4, Group_5, Group_6, Group_7 }
        /// <summary>
        /// Static, so every Delay_Eight instance shares one list of combo box entries, each pairing
        /// a Group with its resource label. The GroupListEnum setter replaces this list for all
        /// instances.
        /// </summary>
        public static List<ComboBoxItemGroup> groupListEnum = new List<ComboBoxItemGroup>
            {
                new ComboBoxItemGroup ()
                {
                    ValueGroupEnum = Group.Group_0, ValueGroupString = Resources.Group_0
                 },

                new ComboBoxItemGroup()
                {
                    ValueGroupEnum = Group.Group_1, ValueGroupString = Resources.Group_1
                 },

                new ComboBoxItemGroup()
                {
                    ValueGroupEnum = Group.Group_2, ValueGroupString = Resources.Group_2
                 },

                new ComboBoxItemGroup()
                {
                    ValueGroupEnum = Group.Group_3, ValueGroupString = Resources.Group_3
                 },
                new ComboBoxItemGroup()
                {
                    ValueGroupEnum = Group.Group_4, ValueGroupString = Resources.Group_4
                 },

                new ComboBoxItemGroup()
                {
                    ValueGroupEnum = Group.Group_5, ValueGroupString = Resources.Group_5
                 },

                new ComboBoxItemGroup()
                {
                    ValueGroupEnum = Group.Group_6, ValueGroupString = Resources.Group_6
                 },

                new ComboBoxItemGroup()
                {
                    ValueGroupEnum = Group.Group_7, ValueGroupString = Resources.Group_7
                 }


            };

        /// <summary>
        /// Smallest and largest member delay of each group, in samples. Compute_Group_Max_Mins
        /// fills them just before Adjust uses them.
        /// </summary>
        private double[] mGroup_Max = new double[Constants.OUTPUT_CHANNELS];
        private double[] mGroup_Min = new double[Constants.OUTPUT_CHANNELS];
        /// <summary>
        /// Recomputes the range of every group from the current _samples. The range arrays are
        /// recreated when null or when their length is not 6, and the group arrays are recreated
        /// empty when null.
        /// </summary>
        private void Compute_Group_Max_Mins()
        {
            if( (mGroup_Max == null) || (mGroup_Max.Length != 6))
            {
                mGroup_Max = new double[Constants.OUTPUT_CHANNELS];
                mGroup_Min = new double[Constants.OUTPUT_CHANNELS];
            }

            if(group_0 == null)
            {
                Init_Groups();
            }
            do_group_max_min(0, ref group_0);
            do_group_max_min(1, ref group_1);
            do_group_max_min(2, ref group_2);
            do_group_max_min(3, ref group_3);
            do_group_max_min(4, ref group_4);
            do_group_max_min(5, ref group_5);
            do_group_max_min(6, ref group_6);
            do_group_max_min(7, ref group_7);
        }

        /// <summary>
        /// Walks the membership array by position, so the index equals the channel number. Max
        /// starts at 0 and min at 10000, and each is clamped into 0..MaxDelay as members are found.
        /// A group with no members ends with max 0 and min 10000.
        /// </summary>
        private void do_group_max_min(int group_number, ref bool[] group_members)
        {
            int channel_number = 0;
            mGroup_Max[group_number] = 0;
            mGroup_Min[group_number] = 10000;
            foreach (var b in group_members)
            {
                if (b == true)
                {
                    mGroup_Max[group_number] = Math.Max(_samples[channel_number], mGroup_Max[group_number]);
                    mGroup_Max[group_number] = Math.Min(mGroup_Max[group_number], Constants.MaxDelay);

                    mGroup_Min[group_number] = Math.Min(_samples[channel_number], mGroup_Min[group_number]);
                    mGroup_Min[group_number] = Math.Max(mGroup_Min[group_number], 0);
                }
                channel_number++;
            }
        }
        /// <summary>
        /// Returns the values cached by the last Compute_Group_Max_Mins, so callers must compute
        /// first or they get stale values.
        /// </summary>
        private void Get_Group_Min_Max(Group group, out double min, out double max )
        {
            var i = (int)group;
            min = mGroup_Min[i];
            max = mGroup_Max[i];
        }
        /// <summary>
        /// Builds a 65-byte report: marker 0xA5, the set-delay command, the delay as big-endian 16
        /// bits in bytes 3 and 4, the channel in byte 5 and a checksum in byte 6. For example,
        /// delay 300 = 0x012C gives bytes 0x01 and 0x2C, and a negative delay such as -1 keeps its
        /// low 16 bits, 0xFF 0xFF. Returns true only when both the write and the acknowledgement
        /// succeed.
        /// </summary>
        internal bool Send(int channel, int delay)
        {
            byte[] send_val = new byte[65];

            send_val[0] = 0;
            send_val[1] = 0xA5;
            send_val[2] = Constants.CMD_SET_DELAY;

            UInt16 v = (UInt16)(delay & 0xffff);

            send_val[3] = (byte)(v >> 8);
            send_val[4] = (byte)(delay);

            send_val[5] = (byte)channel;

            send_val[6] = Utils.CalcChecksum(send_val, 6);

            if (USB.Write(ref send_val) == true)
            {
                if (USB.GetAck() != USB.Errors.OK)
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
            return false;

        }
        /// <summary>
        /// Turns a requested new value for one channel into a shared offset for its whole group.
        /// The offset is clamped so no member goes above MaxDelay (limit = MaxDelay - group max) or
        /// below zero (floor = -group min). Example: with members at 100 and 300 samples, asking
        /// channel 0 for 50 gives offset -50, so they become 50 and 250; asking for -200 gives
        /// -300, clamped to -100, so they become 0 and 200.
        /// </summary>
        private void Adjust(int adjusted_channel, Group group, ref bool[] channel_group, double val)
        {
            double min;
            double max;

            val = Convert_Units_to_Samples(val);

            double adjust = val - _samples[adjusted_channel];

            // Make sure proposed change will not change limits out of bounds;


            Compute_Group_Max_Mins();
            Get_Group_Min_Max(group, out min, out max);
            double limit = Constants.MaxDelay - max; // maximum amount greatest channel can be changed

            adjust = val - _samples[adjusted_channel];
            adjust = Math.Min(limit, adjust);
            adjust = Math.Max(-min, adjust);


            // Applies the same offset to each member by channel index, refreshes its view and
            // sends it. The Int16 cast truncates the sent value toward zero, while _samples keeps
            // the fraction.
            int i = 0;
            foreach (var b in channel_group)
            {
                if (b == true)
                {
                    _samples[i] += adjust;
                    Int16 val16 = (Int16)(_samples[i]);

                    OnPropertyChanged("DelayInUnits_" + i.ToString());
                    Send(i, val16);
                }
                i++;
            }


        }



        /// <summary>
        /// Picks the membership array that matches the channel's group and passes it to Adjust by
        /// reference. A value outside the eight groups does nothing.
        /// </summary>
        private void Adjust_Group(int adjusted_channel, Group group, double val)
        {

            switch (group)
            {
                case Group.Group_0:
                    Adjust(adjusted_channel, group, ref group_0, val);
                    break;
                case Group.Group_1:
                    Adjust(adjusted_channel, group, ref group_1, val);
                    break;
                case Group.Group_2:
                    Adjust(adjusted_channel, group, ref group_2, val);
                    break;
                case Group.Group_3:
                    Adjust(adjusted_channel, group, ref group_3, val);
                    break;
                case Group.Group_4:
                    Adjust(adjusted_channel, group, ref group_4, val);
                    break;
                case Group.Group_5:
                    Adjust(adjusted_channel, group, ref group_5, val);
                    break;
                case Group.Group_6:
                    Adjust(adjusted_channel, group, ref group_6, val);
                    break;
                case Group.Group_7:
                    Adjust(adjusted_channel, group, ref group_7, val);
                    break;
            }


        }


        /// <summary>
        /// Each GroupEnum setter stores the choice and moves the channel into that group's array,
        /// so the enum and the arrays stay in step. No delay changes and nothing is sent.
        /// </summary>
        public Group GroupEnum_0
        {
            get { return this.group_enum_0; }
            set
            {
                group_enum_0 = value;
                set_group(0,group_enum_0);
                OnPropertyChanged("GroupEnum_0");

            }
        }
        public Group GroupEnum_1
        {
            get { return this.group_enum_1; }
            set
            {
                group_enum_1 = value;
                set_group(1, group_enum_1);
                OnPropertyChanged("GroupEnum_1");
            }
        }

        public Group GroupEnum_2
        {
            get { return this.group_enum_2; }
            set
            {
                group_enum_2 = value;
                set_group(2, group_enum_2);
                OnPropertyChanged("GroupEnum_2");
            }
        }

        public Group GroupEnum_3
        {
            get { return this.group_enum_3; }
            set
            {
                group_enum_3 = value;
                set_group(3, group_enum_3);
                OnPropertyChanged("GroupEnum_3");
            }
        }

        public Group GroupEnum_4
        {
            get { return this.group_enum_4; }
            set
            {
                group_enum_4 = value;
                set_group(4, group_enum_4);
                OnPropertyChanged("GroupEnum_4");
            }
        }

        public Group GroupEnum_5
        {
            get { return this.group_enum_5; }
            set
            {
                group_enum_5 = value;
                set_group(5, group_enum_5);
                OnPropertyChanged("GroupEnum_5");
            }
        }

        public Group GroupEnum_6
        {
            get { return this.group_enum_6; }
            set
            {
                group_enum_6 = value;
                set_group(6, group_enum_6);
                OnPropertyChanged("GroupEnum_6");
            }
        }


        public Group GroupEnum_7
        {
            get { return this.group_enum_7; }
            set
            {
                group_enum_7 = value;
                set_group(7, group_enum_7);
                OnPropertyChanged("GroupEnum_7");
            }
        }


        public List<ComboBoxItemGroup> GroupListEnum
        {
            get { return groupListEnum; }
            set { groupListEnum = value; }
        }

        /// <summary>
        /// These defaults put channel n in group n, the same as the arrays set by the constructor.
        /// </summary>
        private Group group_enum_0;
        private Group group_enum_1 = Group.Group_1;
        private Group group_enum_2 = Group.Group_2;
        private Group group_enum_3 = Group.Group_3;
        private Group group_enum_4 = Group.Group_4;
        private Group group_enum_5 = Group.Group_5;
        private Group group_enum_6 = Group.Group_6;
        private Group group_enum_7 = Group.Group_7;
    }

    /// <summary>
    /// Combo box entry that pairs a group value with its display text.
    /// </summary>
    public class ComboBoxItemGroup
    {
        public Delay_Eight.Group ValueGroupEnum { get; set; }
        public string ValueGroupString { get; set; }
    }
}
