/*
 * Loads and saves the settings file and pushes a loaded file to the unit. OpenZipSettingsFromDisk
 * swaps the file's delay and mute objects into the view model, places each band at its own band
 * number, sends every gain to the unit and then redraws. Any exception on that path is shown in a
 * message box and reported as false. The open and save commands start in the last file's folder,
 * or in a documents subfolder when there is none. They record the chosen file in user settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Apex.MVVM;
using ExpressionDark;
using Microsoft.Win32;
using DSP8_50_MVVM.DataModel;
using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.Properties;
using DSP8_50_MVVM.ViewModel;

namespace DSP8_50_MVVM.Model
{
    /// <summary>
    /// The unit's profile as the status reports it, and the settings file: open, save and the
    /// one named on the command line.
    /// </summary>
    public class Serialize : NotifyObjectBase
    {
        public enum Profile_Enum { PROFILE_1, PROFILE_2, PROFILE_3 }

        MainViewModel vm;
        public Profile_Enum _profile_num;

        public bool select_profile_1 { get; set; }
        public bool select_profile_2 { get; set; }
        public bool select_profile_3 { get; set; }

        public ICommand Button_Open_File { get; }
        public ICommand Button_Save_File { get; }

        public Serialize(MainViewModel _vm)
        {
            vm = _vm;
            Button_Open_File = new Command(Execute_Open_File);
            Button_Save_File = new Command(Execute_Save_File);
        }

        public void Update_all_properties()
        {
            OnPropertyChanged("select_profile_1");
            OnPropertyChanged("select_profile_2");
            OnPropertyChanged("select_profile_3");
        }

        /// <summary>
        /// Reads a settings file, puts its models in the view model, sends them to the unit and
        /// redraws the response.
        /// </summary>
        public bool OpenZipSettingsFromDisk(string filename)
        {
            try
            {
                Settings_Image image = Settings_Image.Open(File.ReadAllBytes(filename));
                // The mutes object read from the file gets the view model before it is installed
                // and before its Update(true) runs.
                image.mutes.vm = vm;
                vm.delay_eight = image.delay_eight;
                vm.mutes = image.mutes;
                vm.Set_DataContexts();
                // Each band goes in at its own band number, so the order of bands in the file does
                // not matter.
                foreach (PEQ_F_Q_G band in image.bands)
                    vm.peq_f_q_g_collection[band.band] = band;

                vm.delay_eight.Update(true);
                vm.mutes.Update(true);
                // Each band sends eight reports, one per channel, so a file of 31 bands sends 248.
                foreach (PEQ_F_Q_G band in image.bands)
                    for (int channel = 0; channel != 8; channel++)
                        vm.peq.Send(channel, band.band, band.gain[channel]);

                // -1 is the same argument the EQ tab's all-flat command passes after changing
                // every band.
                ComputeResponse.ComputePeqGains(-1);
                vm.peq.UpdateBands();
                return true;
            }
            catch (Exception e)
            {
                DarkMessageBox.Show(e.Message, "Error");
                return false;
            }
        }

        private string Start_Folder()
        {
            // CreateDirectory does nothing if the folder exists, so the documents folder is there
            // even when the last file's folder is used.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Constants.Document_Dir);
            Directory.CreateDirectory(folder);
            // A saved LastFile wins, so the dialogs open where the user last opened or saved a
            // file.
            return string.IsNullOrEmpty(Settings.Default.LastFile) ? folder : Path.GetDirectoryName(Settings.Default.LastFile);
        }

        void Execute_Open_File(object obj)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "Settings files (*.ps8)|*.ps8|All files (*.*)|*.*",
                InitialDirectory = Start_Folder(),
                FileName = Path.GetFileName(Settings.Default.LastFile)
            };
            // The && means the file is only read if the dialog was confirmed, and LastFile is only
            // updated if the load succeeded.
            if (dialog.ShowDialog() == true && OpenZipSettingsFromDisk(dialog.FileName))
            {
                Settings.Default.LastFile = dialog.FileName;
                Settings.Default.Save();
            }
        }

        void Execute_Save_File(object obj)
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Filter = "Settings files (*.ps8)|*.ps8|All files (*.*)|*.*",
                InitialDirectory = Start_Folder(),
                FileName = string.IsNullOrEmpty(Settings.Default.LastFile) ? Customer.LocalConstants.default_file_name : Path.GetFileName(Settings.Default.LastFile)
            };
            if (dialog.ShowDialog() != true)
                return;

            // The image takes the current delay, mute and band models from the view model at the
            // moment of saving.
            Settings_Image image = new Settings_Image { delay_eight = vm.delay_eight, mutes = vm.mutes, bands = vm.peq_f_q_g_collection.ToArray() };
            File.WriteAllBytes(dialog.FileName, image.Save());
            Settings.Default.LastFile = dialog.FileName;
            Settings.Default.Save();
        }
    }
}
