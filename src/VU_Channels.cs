/*
 * Holds eight channel levels and a mid level for data binding. Each setter stores its value and
 * then calls OnPropertyChanged with the property's name. That call happens on every assignment,
 * even when the new value equals the old one.
 */
namespace DSP8_50_MVVM
{
    /// <summary>
    /// Hold the 8 channels data at any one time.
    /// </summary>
    public class VU_Channels : Helper.NotifyObjectBase
    {
        /// <summary>
        /// Starts at 10, while every channel starts at 0; no setter clamps or checks its value.
        /// </summary>
        int midLevel = 10;
        public int MidLevel { get => midLevel;
                                // The string must match the property name exactly, since WPF
                                // bindings match change notifications by name; renaming a property
                                // without its string stops updates.
                                set { midLevel = value; OnPropertyChanged("MidLevel"); } }
        double chan1 = 0;

        public double Chan1 { get => chan1;
                                set { chan1 = value; OnPropertyChanged("Chan1"); } }
        double chan2 = 0;

        public double Chan2 { get => chan2;
                                set { chan2 = value; OnPropertyChanged("Chan2"); } }
        double chan3 = 0;

        public double Chan3 { get => chan3;
                              set { chan3 = value; OnPropertyChanged("Chan3"); } }
        double chan4 = 0;

        public double Chan4 { get => chan4;
                                set { chan4 = value; OnPropertyChanged("Chan4"); } }
        double chan5 = 0;

        public double Chan5 { get => chan5;
                                set { chan5 = value; OnPropertyChanged("Chan5"); } }
        double chan6 = 0;

        public double Chan6 { get => chan6; 
                                set { chan6 = value; OnPropertyChanged("Chan6"); } }
        double chan7 = 0;

        public double Chan7 { get => chan7;
                                set { chan7 = value; OnPropertyChanged("Chan7"); } }
        double chan8 = 0;

        public double Chan8 { get => chan8;
                                set { chan8 = value; OnPropertyChanged("Chan8"); } }
    }
}
