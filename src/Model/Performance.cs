/*
 * Holds six display slots for binding to a view, each with a description, an elapsed-time text and
 * a count. Every setter routes through a helper that stores the value in the matching array slot
 * and raises a change event named with the slot number, so setting Description_3 raises
 * "Description_3". Nothing in the class measures or counts anything itself; it only stores what is
 * written to it.
 */
using DSP8_50_MVVM.Helper;
using System;
using System.Timers;

namespace DSP8_50_MVVM.Model
{
    public class Performance : NotifyObjectBase
    {
        /// <summary>
        /// Parallel arrays indexed by slot 0..5. The strings start null and the counts start at 0
        /// until written.
        /// </summary>
        private string[] description = new string[6];
        private string[] elapsed = new string[6];
        private int[] count= new int[6];

        public Performance()
        {

        }


        /// <summary>
        /// The event name is built from the index, so it matches a property only for 0..5. Any
        /// other index throws on the array access before any event is raised.
        /// </summary>
        private void Set_Description(int index, String s)
        {
            description[index] = s;
            OnPropertyChanged("Description_" + index);
        }

        private void Set_Elapsed(int index, String s)
        {
            elapsed[index] = s;
            OnPropertyChanged("Elapsed_" + index);
        }

        /// <summary>
        /// Same store-then-notify pattern as the other two helpers, for the integer counts.
        /// </summary>
        private void Set_Count(int index, int s)
        {
            count[index] = s;
            OnPropertyChanged("Count_" + index);
        }
        /// <summary>
        /// Each numbered property is a thin view over its array slot. Writes go through the helper
        /// so bindings see the change.
        /// </summary>
        public string Description_0
        {

            get
            {
                return description[0];
            }
            set
            {
                Set_Description(0, value);
            }
        }

        public string Description_1
        {

            get
            {
                return description[1];
            }
            set
            {
                Set_Description(1, value);
            }
        }
        public string Description_2
        {

            get
            {
                return description[2];
            }
            set
            {
                Set_Description(2, value);
            }
        }
        public string Description_3
        {

            get
            {
                return description[3];
            }
            set
            {
                Set_Description(3, value);
            }
        }

        public string Description_4
        {

            get
            {
                return description[4];
            }
            set
            {
                Set_Description(4, value);
            }
        }

        public string Description_5
        {

            get
            {
                return description[5];
            }
            set
            {
                Set_Description(5, value);
            }
        }

        public string Elapsed_0
        {

            get
            {
                return elapsed[0];
            }
            set
            {
                Set_Elapsed(0, value);
            }
        }

        public string Elapsed_1
        {

            get
            {
                return elapsed[1];
            }
            set
            {
                Set_Elapsed(1, value);
            }
        }

        public string Elapsed_2
        {

            get
            {
                return elapsed[2];
            }
            set
            {
                Set_Elapsed(2, value);
            }
        }

        public string Elapsed_3
        {

            get
            {
                return elapsed[3];
            }
            set
            {
                Set_Elapsed(3, value);
            }
        }

        public string Elapsed_4
        {

            get
            {
                return elapsed[4];
            }
            set
            {
                Set_Elapsed(4, value);
            }
        }

        public string Elapsed_5
        {

            get
            {
                return elapsed[5];
            }
            set
            {
                Set_Elapsed(5, value);
            }
        }

        public int Count_0
        {

            get
            {
                return count[0];
            }
            set
            {
                Set_Count(0, value);
            }
        }

        public int Count_1
        {

            get
            {
                return count[1];
            }
            set
            {
                Set_Count(1, value);
            }
        }
        public int Count_2
        {

            get
            {
                return count[2];
            }
            set
            {
                Set_Count(2, value);
            }
        }

        public int Count_3
        {

            get
            {
                return count[3];
            }
            set
            {
                Set_Count(3, value);
            }
        }

        public int Count_4
        {

            get
            {
                return count[4];
            }
            set
            {
                Set_Count(4, value);
            }
        }

        public int Count_5
        {

            get
            {
                return count[5];
            }
            set
            {
                Set_Count(5, value);
            }
        }

    }
}
