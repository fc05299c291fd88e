using System;
using DSP8_50_MVVM.Helper;

namespace DSP8_50_MVVM.Model
{
    /// <summary>
    /// The setup tab's model: the unit's password as the status reply reports it.
    /// </summary>
    public class Setup : NotifyObjectBase
    {
        public UInt16 Current_PSC_Password { get; set; }
    }
}
