using System.Windows;

namespace DSP8_50_MVVM
{
    /// <summary>
    /// Starts MainView. A settings file named as the first command-line argument is handed on in
    /// Properties["Settings_File"], where MainView.Window_Loaded opens it.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
                Properties["Settings_File"] = e.Args[0];
        }
    }
}
