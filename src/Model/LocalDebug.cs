/*
 * Keeps a window handed in by the constructor and exposes a command that shows it. It also exposes
 * a checked flag that raises a change notification each time it is set, so a bound view stays in
 * step.
 */
using Apex.MVVM;
using DSP8_50_MVVM.Helper;
using System.Windows;
using System.Windows.Input;

namespace DSP8_50_MVVM.Model
{
    public class LocalDebug : NotifyObjectBase
    {
        public ICommand CheckBox_Show_Memory { get; private set; }

        /// <summary>
        /// Shows the window handed in at construction; CheckBox_Show_Memory runs it.
        /// </summary>
        void Execute_Show_Memory_Command(object obj)
        {
            window.Show();
        }

        bool ischecked;

        Window window;

        public LocalDebug(Window _window)
        {
            window = _window;
            // The command wraps Execute_Show_Memory_Command, so running it shows whatever window
            // was given here. A null window throws only when the command runs.
            CheckBox_Show_Memory = new Command(Execute_Show_Memory_Command);
        }

        public bool isChecked
        {
            get
            {
                return ischecked;
            }

            set
            {
                ischecked = value;
                OnPropertyChanged("isChecked");
            }
        }
    }
}
