using System;
using System.ComponentModel;

namespace DSP8_50_MVVM.Helper
{
    /// <summary>
    /// Base of every model: raises PropertyChanged for bindings. The event is not serialized, so
    /// a model written to a settings file carries only its data.
    /// </summary>
    [Serializable]
    public class NotifyObjectBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
