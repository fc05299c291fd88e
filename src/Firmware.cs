/*
 * Handles firmware and configuration updates for the firmware tab, sending data to the device over
 * USB HID as 65-byte reports that start with report ID 0 and the marker 0xA5. Each button is bound
 * to a command whose handler picks a file or downloads one, then hands it to one of two write
 * paths. programFromLocal reads a text file of hex records and sends them one at a time through
 * ProgramData, which erases each new 512-byte page before writing to it. Upload_PSC and
 * BinarytoEEProm instead wrap a raw image in a 192-byte text header plus a checksum byte, erase
 * whole 4 KB sectors and stream the result with WriteBlocks. All progress text goes into one
 * shared string, exposed as TextViewer and TextViewerCR. The Simulate flag suppresses the USB
 * writes in WriteBlocks and ProgramData, and it is forced on when no device is online.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Net;
using System.Security;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Windows.Threading;
using Apex.MVVM;
using ExpressionDark;
using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.ViewModel;
using DSP8_50_MVVM.Properties;


namespace DSP8_50_MVVM
{
    /// <summary>
    /// Keeps the view and view model passed at construction and calls back into them for status
    /// messages, timer control, tab switching and connection checks.
    /// </summary>
    public class Firmware:NotifyObjectBase
    {
        MainView mv;
        MainViewModel vm;

        public ICommand Button_Program_PS8_From_Web { get; }
        public ICommand Button_Program_PSC_From_Web { get; }
        public ICommand Button_Program_From_Local { get; }
        public ICommand Button_Program_Bluetooth { get; }
        public ICommand Button_Upload_Bluetooth { get; }
        public ICommand Button_Close_Firmware { get; }
        public ICommand Button_Program_DSP { get; }
        public ICommand Button_Upload_PSC { get; }
        public ICommand Button_Start_Bootloader { get; }
        public ICommand Button_Open_PSC_File { get; }
        public ICommand Button_Program_PSC_File { get; }
        public Command Button_Today { get; private set; }
        public ICommand Button_Start_PS8 { get; }
        public ICommand Button_Test { get; }

        private bool _simulate = false;
        private string _text_viewer;
        private string _psc_version_loader;


        /// <summary>
        /// Polls the device for Bluetooth module output. Execute_Upload_Bluetooth starts it and
        /// bt_read_timer_Tick stops it.
        /// </summary>
        DispatcherTimer BT_Read_Timer = new DispatcherTimer();
        /// <summary>
        /// Counts ticks since the last read that returned text; it is reset to 0 whenever text
        /// arrives.
        /// </summary>
        int timer_count = 0;

        /// <summary>
        /// Byte codes for programming operations; programFromLocal receives one as its pt argument.
        /// </summary>
        public enum ProgrammingType : int
        {
            Program = 0x81,
            ERASE = 0x82,
            VERIFY = 0x87,
            STATUS = 0x8f
        };
        /// <summary>
        /// Page address, with the low 9 bits cleared, of the last erase ProgramData sent.
        /// programFromLocal resets it to 0 before each run.
        /// </summary>
        private UInt32 lastErased = 0;
        /// <summary>
        /// Sector size used to size erases and place images: 16 sectors put the PSC image at
        /// 0x10000 and 48 sectors put the Bluetooth configuration at 0x30000.
        /// </summary>
        private const int NUM_BYTES_PER_4096_SECTOR = 4096;

        /// <summary>
        /// Binds each button command to its handler and hooks up the Bluetooth read timer's tick;
        /// the timer itself is not started here.
        /// </summary>
        public Firmware(MainView _mv, MainViewModel _vm)
        {
            mv = _mv;
            vm = _vm;

            Button_Program_PS8_From_Web = new Command(Execute_Program_PS8_From_Web);
            Button_Program_PSC_From_Web = new Command(Execute_Program_PSC_From_Web);
            Button_Program_From_Local = new Command(Execute_Program_From_Local);
            Button_Close_Firmware = new Command(Execute_Close_Firmware);
            Button_Program_Bluetooth = new Command(Execute_Program_Bluetooth);
            Button_Upload_Bluetooth = new Command(Execute_Upload_Bluetooth);
            Button_Program_DSP = new Command(Execute_Button_Program_DSP);
            Button_Start_Bootloader = new Command(Execute_Start_Bootloader);
            Button_Upload_PSC = new Command(Execute_Upload_PSC);
            Button_Start_PS8 = new Command(Execute_Start_PS8);
            Button_Test = new Command(Execute_Button_Test);

            this.Button_Today = new Command(this.Execute_Button_Today);

            BT_Read_Timer.Tick += bt_read_timer_Tick;

        }

        /// <summary>
        /// Builds the flash packet in four 48-byte text fields: description at 0, version at 48,
        /// date at 96, and the image length as decimal digits at 144. The image follows at 192 and
        /// one checksum byte goes last. Longer strings are cut to 48 bytes; shorter ones leave zero
        /// padding.
        /// </summary>
        void Upload_PSC(ref byte[] bImage, string version)
        {
            byte[] packet = new byte[bImage.Length + 193];
            byte[] bytes = Encoding.UTF8.GetBytes(Settings.Default.PSC_Description);
            Array.Copy(bytes, 0, packet, 0, Math.Min(bytes.Length, 48));
            bytes = Encoding.UTF8.GetBytes(version);
            Array.Copy(bytes, 0, packet, 48, Math.Min(bytes.Length, 48));
            bytes = Encoding.UTF8.GetBytes(Settings.Default.PSC_Date);
            Array.Copy(bytes, 0, packet, 96, Math.Min(bytes.Length, 48));
            bytes = Encoding.UTF8.GetBytes(bImage.Length.ToString());
            Array.Copy(bytes, 0, packet, 144, Math.Min(bytes.Length, 48));
            Array.Copy(bImage, 0, packet, 192, bImage.Length);
            // The checksum goes in the final slot and is computed with the count of bytes that
            // come before it.
            packet[bImage.Length + 192] = Utils.CalcChecksum(packet, packet.Length - 1);

            // One sector is always added to the whole-sector count. A 10000-byte image gives a
            // 10193-byte packet, 10193 / 4096 = 2, so 3 sectors are erased and the wait is 3*25+25
            // = 100 ms.
            int numSectors = packet.Length / NUM_BYTES_PER_4096_SECTOR;
            numSectors++;
            Utils.Erase_4K_Sectors(NUM_BYTES_PER_4096_SECTOR * 16, numSectors);
            Thread.Sleep(numSectors * 25 + 25);
            // The view model's timer is switched off only for the block write and switched back on
            // once WriteBlocks returns.
            vm.Timer.IsEnabled = false;
            WriteBlocks(NUM_BYTES_PER_4096_SECTOR * 16, packet.Length, 0, packet, false);
            vm.Timer.IsEnabled = true;
        }

        /// <summary>
        /// Rewinds the stream and uploads its full contents. Any exception is shown in a message
        /// box rather than passed on.
        /// </summary>
        void Upload_PSC(MemoryStream memoryStream, string version)
        {
            try
            {
                memoryStream.Position = 0;
                byte[] bImage = memoryStream.ToArray();
                Upload_PSC(ref bImage, version);

            }
            catch (Exception e)
            {
                DarkMessageBox.Show(e.Message);

            }
        }


        /// <summary>
        /// Returns the text between the first '#' and ".bin". For example, "loader#1.2.bin" gives
        /// "1.2". With no '#' it returns everything before ".bin"; with no ".bin" Substring throws.
        /// </summary>
        string ParseVersion(string filename)
        {
            int k = filename.IndexOf("#");
            int i = filename.IndexOf(".bin");
            return filename.Substring(k + 1, i - k - 1);
        }

        /// <summary>
        /// Parses the version from the full path of the chosen file, saves settings, copies the
        /// file into memory and uploads it. File and parse errors are shown in a message box.
        /// </summary>
        private void Execute_Upload_PSC(object obj)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = "PSC files (*.bin)|*.bin|All files (*.*)|*.*";

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    PSC_Version_Loader = ParseVersion(openFileDialog.FileName);
                    // Persists the description and date edited through PSC_Description and
                    // PSC_Date, which only change the in-memory settings.
                    Settings.Default.Save();
                    MemoryStream memoryStream = new MemoryStream();
                    Stream fileStream = File.Open(openFileDialog.FileName, FileMode.Open);
                    fileStream.CopyTo(memoryStream);
                    fileStream.Close();

                    Upload_PSC(memoryStream, PSC_Version_Loader);
                }
                catch (Exception e)
                {
                    DarkMessageBox.Show(e.Message);
                }
            }
            else
                return;
        }
        /// <summary>
        /// Writes today's short date through PSC_Date, so the view updates; it is persisted only by
        /// a later Settings.Default.Save.
        /// </summary>
        private void Execute_Button_Today(Object obj)
        {
            this.PSC_Date = DateTime.Now.ToShortDateString();
        }
        /// <summary>
        /// Reads and writes the application setting directly; nothing here saves it to disk.
        /// </summary>
        public string PSC_Description
        {
            get
            {
                return Settings.Default.PSC_Description;
            }
            set
            {
                Settings.Default.PSC_Description = value;
                OnPropertyChanged("PSC_Description");
            }
        }
        /// <summary>
        /// Unlike the description and date, the loader version is kept only in a field and is not
        /// stored in settings.
        /// </summary>
        public string PSC_Version_Loader
        {
            get
            {
                return _psc_version_loader;
            }
            set
            {
                _psc_version_loader = value;
                OnPropertyChanged("PSC_Version_Loader");
            }
        }

        public string PSC_Date
        {
            get
            {
                return Settings.Default.PSC_Date;
            }
            set
            {
                Settings.Default.PSC_Date= value;
                OnPropertyChanged("PSC_Date");
            }
        }

        /// <summary>
        /// Sends one header report, then the image in 64-byte chunks, waiting for an ack after
        /// each. It returns false at the first write or ack failure. Only byteImage.Length is used
        /// for the sizes sent.
        /// </summary>
        private bool WriteBlocks(int address, int size, int WhichEE, byte[] byteImage, bool disable_timeout)
        {
            string status = "";
            byte[] blockOut = new byte[65];
            int STRIDE = 64;
            int startByte = 0;
            int blocks = byteImage.Length / STRIDE;
            int remainder = byteImage.Length % STRIDE;
            // Header layout: report ID, marker, command, 24-bit big-endian address in bytes 3–5,
            // 24-bit length in bytes 6–8, memory selector at 9, timeout flag at 10. For example,
            // 0x10000 becomes 01 00 00.
            blockOut[0] = 0;
            blockOut[1] = 0xA5;
            blockOut[2] = Constants.CMD_SET_MEMORY_BLOCK_EX;
            blockOut[3] = (byte)(address >> 16);
            blockOut[4] = (byte)(address >> 8);
            blockOut[5] = (byte)(address >> 0);
            blockOut[6] = (byte)(byteImage.Length >> 16);
            blockOut[7] = (byte)(byteImage.Length >> 8);
            blockOut[8] = (byte)(byteImage.Length >> 0);
            blockOut[9] = (byte)WhichEE;
            blockOut[10] = disable_timeout ? (byte)1 : (byte)0;
            TextViewerCR += string.Format("Writing {0} bytes", byteImage.Length);
            if (!Simulate)
            {
                // GetAck must return 0 before any data is sent; any other value aborts the
                // transfer.
                if (!USB.Write(ref blockOut))
                    return false;
                if (USB.GetAck() != 0) return false;
            }

            vm.Status_Message("");

            vm.Status_Message("");
            // Progress is built on top of the current viewer text, so the first flush keeps what
            // was already shown.
            status = TextViewer;
            int cnt = 0;
            // A 300-byte image runs this loop 4 times, sending 256 bytes, and leaves a remainder
            // of 44 for the final report.
            for (int i = 0; i != blocks; i++)
            {
                blockOut[0] = 0;
                Array.Copy(byteImage, startByte, blockOut, 1, STRIDE);

                if (!Simulate)
                {
                    if (!USB.Write(ref blockOut))
                    {
                        status += string.Format("USB error at address: {0:x4}", address);
                        return false;
                    }
                    // Pumps pending UI messages on iterations where bit 3 of i is clear (i = 0–7,
                    // 16–23, …), so the window keeps redrawing during the blocking loop.
                    if ((i & 8) == 0)
                        System.Windows.Forms.Application.DoEvents();
                    if (USB.GetAck() != 0)
                    {
                        status += string.Format("USB error at address: {0:x4}", address);
                        return false;
                    }
                }
                status += string.Format("Writing address 0x{0:x4}\n", address);
                // cnt is compared before it is incremented, so the viewer is replaced on every
                // 31st block and status then restarts empty.
                if (cnt++ == 30)
                {
                    TextViewer = status;
                    status = "";
                    cnt = 0;
                }
                address += STRIDE;
                startByte += STRIDE;
            }
            // The last partial chunk reuses blockOut, and only the first remainder bytes after the
            // report ID are refreshed.
            if (remainder != 0)
            {
                blockOut[0] = 0;
                Array.Copy(byteImage, startByte, blockOut, 1, remainder);
                Thread.Sleep(15);
                if (!Simulate)
                {
                    if (!USB.Write(ref blockOut))
                        return false;
                    if (USB.GetAck() != 0) return false;

                }
            }
            TextViewerCR += "\nFinished";


            return true;
        }

        /// <summary>
        /// Sends each module command as its own report and waits for an ack, whose value is
        /// ignored. It stops at the first write failure. The view model's timer stays disabled
        /// until the read timer gives up.
        /// </summary>
        void Execute_Upload_Bluetooth(object obj = null)
        {
            TextViewerCR = "";
            vm.Disable_Timer = true;

            string[] bt_commands = {
                "SET CONTROL ECHO 1\r\n",
                "SET BT NAME AlriTec PS8W\r\n",
                "SET PROFILE A2DP SINK\r\n",
               "SET CONTROL CODEC SBC JOINT_STEREO 48000 0\r\n",
               "SET BT CLASS 200428\r\n",
               "SET BT POWER 6 6 6\r\n",
                "SET BT PAIRCOUNT 10\r\n",
                "SET BT SNIFF 4 2 2 8 15\r\n",
               "SET CONTROL PIO 0f 00\r\n",
                "SET CONTROL AUDIO INTERNAL SPDIF KEEPALIVE AA0\r\n",
                "SET CONTROL BIND 1 1 F PIO SET 2 2\r\n",
               "SET CONTROL BIND 2 1 R PIO SET 2 0\r\n",
                "SET CONTROL AUTOCALL 19 5000 A2DP\r\n",
               "SET CONTROL CONFIG 1000 2000 2000 0100\r\n",
                "SET PROFILE SPP\r\n",
                "SET\r\n",
                "INFO CONFIG\r\n",
                "RESET\r\n"
            };

            byte[] new_report = new byte[65];
            byte[] bytes;

            new_report[0] = 0;
            new_report[1] = 0xa5;
            new_report[2] = Constants.CMD_UPDATE_BT_REMOTE;

            // Each report carries the command length at byte 3, a fixed 10 at byte 4 and the ASCII
            // text from byte 5. That leaves 60 bytes, and a longer command makes Array.Copy throw.
            foreach (string s in bt_commands)
            {
                new_report[4] = 10;

                // The name command is rebuilt from the saved Bluetooth_Name setting instead of
                // using the listed text.
                if (s.Contains("BT NAME"))
                {
                    string sendchars = string.Format("Set BT Name {0}\r\n", Settings.Default.Bluetooth_Name);
                    bytes = Encoding.ASCII.GetBytes(sendchars);
                }
                else
                    bytes = Encoding.ASCII.GetBytes(s);
                new_report[3] = (byte)bytes.Length;
                Array.Copy(bytes, 0, new_report, 5, bytes.Length);

                if (!USB.Write(ref new_report)) return;
                USB.GetAck();

                // The 20 ms read timer is restarted after every command, so polling begins as soon
                // as the first command is sent.
                BT_Read_Timer.Interval = new TimeSpan(0, 0, 0, 0, 20);
                BT_Read_Timer.Start();
            }
            return;
        }
        /// <summary>
        /// Each tick asks the device for up to 50 bytes of module output and appends any text to
        /// the viewer. After 100 ticks in a row with no text, about 2 s at 20 ms, polling stops and
        /// the view model's timer is re-enabled.
        /// </summary>
        void bt_read_timer_Tick(object sender, EventArgs e)
        {

            if (timer_count++ == 100)
            {
                timer_count = 0;
                BT_Read_Timer.Stop();
                vm.Disable_Timer = false;
                return;
            }
            byte[] new_report = new byte[65];

            new_report[0] = 0;
            new_report[1] = 0xa5;
            new_report[2] = Constants.CMD_BT_READ;
            new_report[3] = 50;
            if (!USB.Write(ref new_report)) return;
            byte[] readBuffer = USB.Read();
            // A null read stops polling at once, without the idle-count path.
            if (readBuffer == null)
            {
                BT_Read_Timer.Stop();
                return;
            }

            // Byte 4 of the reply is the number of text bytes, which start at byte 5. A zero count
            // counts as an idle tick.
            if (readBuffer[4] == 0)
                return;
            string mystring = System.Text.Encoding.Default.GetString(readBuffer, 5, readBuffer[4]);
            TextViewer = TextViewer + mystring;
            timer_count = 0;

        }
        /// <summary>
        /// Sleeps 30 ms on a thread-pool thread so the caller's thread stays free, then returns 1.
        /// </summary>
        async Task<int> SomeDelay()
        {
            int retval = 1;

            await Task.Run(() =>
            {
                Thread.Sleep(30);
            });

            return retval;
        }
        /// <summary>
        /// Starts the delay first, sets Debug_Text while it runs, then waits for it, so the text
        /// change is shown before at least 30 ms have passed.
        /// </summary>
        async Task<int> updateTextAsync(string s)
        {
            Task<int> innerTask = SomeDelay();   // Some other thread blocks for 30ms
            Debug_Text = s;

            await innerTask;
            return 0;
        }

        /// <summary>
        /// Asks the view model to mute the selected Mute_Channel, passing 2000 along with it.
        /// </summary>
        void Execute_Button_Test(object obj)
        {
            vm.Timer_Mute(this.Mute_Channel, 2000);

        }
        public int Mute_Channel
        {
            get
            {
                return _mute_channel;
            }
            set
            {
                _mute_channel = value;
                OnPropertyChanged("Mute_Channel");
            }
        }

        private int _mute_channel;
        private string _ps8_serial;
        private string _ps8_version;

        /// <summary>
        /// Opens the chosen text file and hands the reader to LoadFlash, which is responsible for
        /// closing it.
        /// </summary>
        private void Execute_Button_Program_DSP(object obj)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            StreamReader streamReader = null;

            openFileDialog.Filter = "Flash  files (*.txt)|*.txt|All files (*.*)|*.*";

            if (openFileDialog.ShowDialog() == true)
            {
                streamReader = new StreamReader(openFileDialog.FileName);
            }
            else
                return;
            LoadFlash(streamReader);
        }

        /// <summary>
        /// Parses space-separated hex words into buff until a second 0x1a2b3c0d marker word is
        /// seen, then packs them into 512-byte blocks and reports progress. Parse errors are shown,
        /// the reader is closed and false is returned.
        /// </summary>
        private bool LoadFlash(StreamReader sr)
        {
            int cnt = 0;

            TextViewerCR = "*********Erasing Flash*********";

            // Outside simulation mode the reader is closed and false is returned before any
            // parsing.
            if (!Simulate) { sr.Close(); return false; }
            string line = "";
            char[] delims = { ' ' };
            // Room for 30000 words; more entries would overflow the array and land in the catch
            // below.
            uint[] buff = new uint[30000];
            int entries = 0;


            try
            {
                while (Utils.GetLine(sr, ref line))
                {
                    if (line[0] == 0)
                        break;
                    // Only lines of 16 characters or fewer, or lines containing a space, are
                    // parsed. Longer lines without a space are skipped.
                    if (line.Length <= 16 || line.Contains(' '))
                    {
                        string[] st = line.Split(delims);
                        foreach (string s in st)
                        {
                            if (s == "") continue;
                            buff[entries] = Convert.ToUInt32(s, 16);
                            // The marker word itself is stored and counted as an entry before the
                            // loop stops on the second occurrence.
                            if (buff[entries++] == 0x1a2b3c0d)
                                cnt++;
                            if (cnt == 2)
                                break;
                        }
                        if (cnt == 2)
                            break;
                    }
                    else
                        continue;

                }
            }
            catch (Exception e)
            {
                DarkMessageBox.Show(e.Message);
                if (sr != null)
                    sr.Close();

                return false;
            }

            sr.Close();
            TextViewerCR += "Writing Flash";

            byte[] blocks = new byte[512];
            int currentByte = 0;
            int i = 0;

            int address = 0;

            int imageSize = 0;
            byte[] imageBlock = new byte[49000];



            // Each pass consumes 128 words, or 512 bytes, and advances the displayed address by
            // 512. A final partial pass reads the zero-filled tail of buff.
            while (i < entries)
            {
                currentByte = 0;
                for (int j = 0; j != 128; j++)
                {
                    // BitConverter gives host byte order. On a little-endian host the reverse
                    // makes it big-endian, so 0x11223344 is stored as 11 22 33 44.
                    byte[] hold = BitConverter.GetBytes(buff[i++]);
                    Array.Reverse(hold);
                    Array.Copy(hold, 0, blocks, currentByte, 4);
                    Array.Copy(hold, 0, imageBlock, imageSize, 4);
                    currentByte += 4;
                    imageSize += 4;
                }
                TextViewerCR += string.Format("Address: {0:x4}", address);
                address += 512;
            }
            TextViewerCR += "Done!";
            TextViewerCR += "Comparing Flash";

            if (Simulate)
            {
                TextViewerCR += "Cannot compare in simulation mode";
                return true;
            }

            int test_address = 0;
            byte[][] newBlocks = new byte[80][];

            // Reads 80 chunks of 630 bytes each. A chunk gets up to 5 attempts, and tries is reset
            // after every chunk that succeeds.
            int tries = 0;
            for (i = 0; i != 80; i++)
            {
                newBlocks[i] = new byte[630];
                do
                {
                    if (GetRemoteFlash(test_address, ref newBlocks[i], 630) == true)
                        break;
                    tries++;
                    TextViewerCR += string.Format(" Retry #{0}", tries);
                } while (tries < 5);
                if (tries == 5)
                {
                    TextViewerCR += string.Format("GetRemoteFlash() failed at address {0:X4}", test_address);
                    return false;
                }

                TextViewerCR += string.Format("Address {0:X4}", test_address);
                test_address += 630;
                tries = 0;
            }
            return true;
        }

        private bool GetRemoteFlash(int address, ref byte[] buffer, int size)
        {

            return true;
        }

        /// <summary>
        /// Takes the version from the file name between '#' and ".cfg", for example
        /// "configuration_#12345678.cfg" gives "12345678". It stores the version and, after
        /// confirmation, saves settings and transfers the file.
        /// </summary>
        private void Execute_Program_Bluetooth(object obj)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = "Bluetooth config files (*.cfg)|*.cfg|All files (*.*)|*.*";

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    int k = openFileDialog.FileName.IndexOf("#");
                    int i = openFileDialog.FileName.IndexOf(".cfg");
                    string version = openFileDialog.FileName.Substring(k + 1, i - k - 1);
                    // Parsing to int only checks that the version is numeric; the number itself is
                    // not kept.
                    int incoming_eepromversionId = int.Parse(version);
                    this.Bluetooth_Version = version;
                    if (DarkMessageBox.Show("OK to save to flash?", "", DarkMessageBox.Buttons.OKCancel) == System.Windows.Forms.DialogResult.OK)
                    {
                        Settings.Default.Save();
                        Transfer_Bluetooth_Code_to_EEProm(openFileDialog.FileName);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    DarkMessageBox.Show(e.Message, "Error");
                }
                catch
                {
                    DarkMessageBox.Show("Filename must have version number appended,\nsuch as 'configuration_#12345678.cfg'", "Error");
                }
            }
        }

        /// <summary>
        /// Echoes the file's lines to the viewer, writes the raw file to flash at 0x30000 with the
        /// saved name, version and date as header, then sends the fixed command list in
        /// Execute_Upload_Bluetooth. The file's lines are not what goes to the module.
        /// </summary>
        private void Transfer_Bluetooth_Code_to_EEProm(string fileName)
        {
            string[] lines = System.IO.File.ReadAllLines(fileName);

            // Display the file contents by using a foreach loop.
            TextViewerCR = "Bluetooth Configuration:\n";
            MemoryStream memoryStream;
            foreach (string line in lines)
            {
                // Each assignment through TextViewerCR adds a newline, so every file line appears
                // on its own line.
                TextViewerCR = TextViewerCR + line;
            }
            memoryStream = new MemoryStream();

            using (Stream fileStream = File.Open(fileName, FileMode.Open))
            {
                fileStream.CopyTo(memoryStream);
                fileStream.Close();
                memoryStream.Position = 0;
            }
            BinarytoEEProm(Settings.Default.Bluetooth_Name, Settings.Default.Bluetooth_Version,
                Settings.Default.Bluetooth_Date, memoryStream, false, NUM_BYTES_PER_4096_SECTOR * 48);
            TextViewerCR += "\n\rUpload finished, sending to Bluetooth module.";

            TextViewerCR += "Done.";
            Execute_Upload_Bluetooth(null);
        }
        /// <summary>
        /// Uses the same packet layout and sector arithmetic as Upload_PSC, but with the header
        /// strings and flash address passed in, and without pausing the view model's timer. When
        /// bSimulate is true nothing is erased or written.
        /// </summary>
        public void BinarytoEEProm(string Description, string Version, string Date, MemoryStream ms, bool bSimulate, int address)
        {
            byte[] bImage = ms.ToArray();
            byte[] packet = new byte[bImage.Length + 193];
            byte[] bytes = Encoding.UTF8.GetBytes(Description);
            Array.Copy(bytes, 0, packet, 0, Math.Min(bytes.Length, 48));
            bytes = Encoding.UTF8.GetBytes(Version);
            Array.Copy(bytes, 0, packet, 48, Math.Min(bytes.Length, 48));
            bytes = Encoding.UTF8.GetBytes(Date);
            Array.Copy(bytes, 0, packet, 96, Math.Min(bytes.Length, 48));
            bytes = Encoding.UTF8.GetBytes(bImage.Length.ToString());
            Array.Copy(bytes, 0, packet, 144, Math.Min(bytes.Length, 48));
            Array.Copy(bImage, 0, packet, 192, bImage.Length);
            packet[bImage.Length + 192] = Utils.CalcChecksum(packet, packet.Length - 1);

            int numSectors = packet.Length / NUM_BYTES_PER_4096_SECTOR;
            numSectors++;
            if (!bSimulate)
            {
                // Replaces the viewer text, which clears the configuration lines echoed just
                // before this call.
                TextViewerCR = string.Format("Erasing {0} Sectors at Address {1:x4}", numSectors, address);
                Utils.Erase_4K_Sectors(address, numSectors);
                Thread.Sleep(numSectors * 25 + 25);
                WriteBlocks(address, packet.Length, 0, packet, false);
            }

        }
        /// <summary>
        /// Bluetooth_Name, Bluetooth_Version and Bluetooth_Date all read and write application
        /// settings directly; only explicit Settings.Default.Save calls persist them.
        /// </summary>
        public string Bluetooth_Name
        {
            get
            {
                return Settings.Default.Bluetooth_Name;
            }
            set
            {
                Settings.Default.Bluetooth_Name = value;
                OnPropertyChanged("Bluetooth_Name");
            }
        }
        public string Bluetooth_Version
        {
            get
            {
                return Settings.Default.Bluetooth_Version;
            }
            set
            {
                Settings.Default.Bluetooth_Version = value;
                OnPropertyChanged("Bluetooth_Version");
            }
        }
        public string Bluetooth_Date
        {
            get
            {
                return Settings.Default.Bluetooth_Date;
            }
            set
            {
                Settings.Default.Bluetooth_Date = value;
                OnPropertyChanged("Bluetooth_Date");
            }
        }
        /// <summary>
        /// When true, WriteBlocks and ProgramData skip USB traffic and ProgramData sleeps instead.
        /// The programming handlers set it to true when the device is offline, and it stays set
        /// afterwards.
        /// </summary>
        public bool Simulate
        {
            get
            {
                return _simulate;
            }
            set
            {
                _simulate = value;
                OnPropertyChanged("Simulate");
            }
        }
        public string TextViewer
        {
            get
            {
                return _text_viewer;
            }
            set
            {
                _text_viewer = value;
                OnPropertyChanged("TextViewer");
            }
        }

        /// <summary>
        /// Shares the TextViewer field. The setter appends a newline, so TextViewerCR += "Done"
        /// yields the old text followed by "Done\n". Change notification is raised for TextViewer,
        /// which the view binds to.
        /// </summary>
        public string TextViewerCR
        {
            get
            {
                return _text_viewer;
            }
            set
            {
                _text_viewer = value + "\n";
                OnPropertyChanged("TextViewer");
            }

        }

        /// <summary>
        /// Hides the firmware tab and switches the tab control back to its first tab.
        /// </summary>
        void Execute_Close_Firmware(object obj)
        {
            mv.tabitem_firmware.Visibility = Visibility.Collapsed;
            mv.tabControl.SelectedIndex = 0;
        }
        private string _debug_string = "Status";
        public string Debug_Text
        {
            get
            {
                return _debug_string;
            }
            set
            {
                _debug_string = value;
                OnPropertyChanged("Debug_Text");
            }
        }
        /// <summary>
        /// Turns off status updates and, if the bootloader device is already present, reports
        /// BOOTLOADER at once. Otherwise it sends the jump command and polls for the bootloader
        /// product ID. Status updates remain off on return.
        /// </summary>
        private MainViewModel.Connected_Device_Enum Start_Bootloader()
        {
            Debug_Text = "Waiting to enter Bootloader...";
            vm.status.Allow_Status = false;
            if (USB.Find_PID(LocalConstants.ZentevoVendorID, LocalConstants.bootloaderProductID))
            {
                Debug_Text = "Already Connected";
                vm.Status_Message("Bootloader Connected", Brushes.Orange);
                return MainViewModel.Connected_Device_Enum.BOOTLOADER;
            }
            byte[] buffer = new byte[65];

            buffer[0] = 0x00;
            buffer[1] = 0xa5;
            buffer[2] = Constants.CMD_JMP_BOOTLOADER;
            USB.Write(ref buffer);
            int count = 0;
            // Polls every 100 ms. count++ == 40 fires on the 41st poll, so it gives up after about
            // 4.1 s and lets Check_Connected report what is attached.
            while (USB.Find_PID(LocalConstants.ZentevoVendorID, LocalConstants.bootloaderProductID) == false)
            {
                Thread.Sleep(100);
                if (count++ == 40)
                {
                    Debug_Text = "Failed";
                    return vm.Check_Connected();
                }
            }

            Debug_Text = "Entered Bootloader";
            // Waits 2 s after the bootloader appears before asking the view model what is
            // connected. This blocks the calling thread.
            Thread.Sleep(2000);
            return vm.Check_Connected();
        }

        private void Execute_Start_Bootloader(object obj)
        {
            Start_Bootloader();
        }
        /// <summary>
        /// Always Hidden, so a bound button never shows.
        /// </summary>
        public Visibility Bootloader_Button_Visible
        {
            get { return Visibility.Hidden; }
        }
        ///PS8 Serial & Version numbers
        public string PS8_Serial
        {
            get
            {
                return _ps8_serial;
            }
            set
            {
                _ps8_serial = value;
                OnPropertyChanged("PS8_Serial");
            }
        }
        public string PS8_Version
        {
            get
            {
                return _ps8_version;
            }
            set
            {
                _ps8_version = value;
                OnPropertyChanged("PS8_Version");
            }
        }

        /// <summary>
        /// The reverse of Start_Bootloader: it sends the start-application command, polls for the
        /// application product ID with the same 41-poll limit, and re-enables status updates and
        /// resets the dirty flags once the application is present.
        /// </summary>
        private MainViewModel.Connected_Device_Enum Start_PS8()
        {
            Debug_Text = "Waiting to enter PS8...";
            if (USB.Find_PID(LocalConstants.ZentevoVendorID, LocalConstants.HID_ProductID))
            {
                Debug_Text = "Already Connected";
                vm.Status_Message("USB Connected", Brushes.LawnGreen);
                vm.status.Allow_Status = true;
                Utils.Init_Dirty();
                return MainViewModel.Connected_Device_Enum.PS8;
            }
            byte[] buffer = new byte[65];

            buffer[0] = 0x00;
            buffer[1] = 0xa5;
            buffer[2] = Constants.CMD_START_APP;
            USB.Write(ref buffer);
            int count = 0;
            while (USB.Find_PID(LocalConstants.ZentevoVendorID, LocalConstants.HID_ProductID) == false)
            {
                Thread.Sleep(100);
                if (count++ == 40)
                {
                    Debug_Text = "Failed";
                    return vm.Check_Connected();
                }
            }

            Debug_Text = "Entered PS8";
            vm.status.Allow_Status = true;

            Utils.Init_Dirty();
            return vm.Check_Connected();
        }
        private void Execute_Start_PS8(object obj)
        {
            Start_PS8();
        }
        /// <summary>
        /// Drops everything from the first "//" onward. For example, "abc // x" becomes "abc ".
        /// </summary>
        string Strip_Comment(string s)
        {
            int i = s.IndexOf("//");
            if (i != -1)
                s = s.Substring(0, i);
            return s;
        }

        /// <summary>
        /// Downloads the version list, finds the PSC file name, downloads that image and uploads it
        /// with Upload_PSC. Only WebException is caught here, and the using declaration disposes
        /// the client when the method exits.
        /// </summary>
        private void Execute_Program_PSC_From_Web(object obj)
        {
            using WebClient client = new WebClient();
            try
            {
                string url = "https://ps8.alritec.example/wpf_ps8/versions.txt?user=add serial # here";

                byte[] loaderBuffer = client.DownloadData(url);
                // Removes CR/LF pairs, lowercases and splits on ';'. Leading spaces are trimmed so
                // labels compare exactly, and file names come back lowercase.
                string[] lines = Encoding.Default.GetString(loaderBuffer).Replace("\r\n", "").Trim().ToLower().Split(';');
                for (int i = 0; i != lines.Length; i++)
                {
                    lines[i] = lines[i].TrimStart(' ');
                }
                string psc_version = "";
                string ps8_version = "";

                for (int i = 0; i != lines.Length; i++)
                {
                    // The value is two entries after its label, skipping the entry in between. For
                    // example, ["psc firmware file name", "x", "psc#7.bin"] gives "psc#7.bin".
                    switch (lines[i])
                    {
                        case "psc firmware file name":
                            i += 2;
                            psc_version = lines[i];
                            break;
                        case "ps8 firmware file name":
                            i += 2;
                            ps8_version = lines[i];
                            break;
                        default:
                            break;
                    }
                }

                ///PSC Version
                if (psc_version == "")
                {
                    DarkMessageBox.Show("Could not find the PSC firmware file, Notice");
                    return;
                }
                // '#' is percent-encoded as %23 so it stays part of the path instead of starting a
                // URL fragment.
                url = "https://ps8.alritec.example/wpf_ps8/" + psc_version.Replace("#", "%23") + "?user=add serial # here";
                loaderBuffer = client.DownloadData(url);

                PSC_Version_Loader = ParseVersion(psc_version);
                Upload_PSC(ref loaderBuffer, PSC_Version_Loader);
            }
            catch (WebException we)
            {
                DarkMessageBox.Show("Could not contact alritec.example,\nplease check your internet connection.\n" + we.Message, "Error");
            }
        }
        /// <summary>
        /// Downloads the version list, fetches the gzip-compressed PS8 record file and decompresses
        /// it. It then makes sure the bootloader is present, programs through programFromLocal and,
        /// on success outside simulation, restarts the application and refreshes the version.
        /// </summary>
        private void Execute_Program_PS8_From_Web(object obj)
        {
            WebClient client = new WebClient();
            try
            {
                string url = "https://ps8.alritec.example/wpf_ps8/versions.txt?user=add serial # here";
                byte[] buffer = client.DownloadData(url);
                string s = Encoding.Default.GetString(buffer).Replace("\r\n", "").Trim().ToLower();
                string[] lines = s.Split(';');
                for (int i = 0; i != lines.Length; i++)
                {
                    lines[i] = lines[i].TrimStart(' ');
                }
                string psc_version = "";
                string ps8_version = "";

                for (int i = 0; i != lines.Length; i++)
                {
                    switch (lines[i])
                    {
                        case "psc firmware file name":
                            i += 2;
                            psc_version = lines[i];
                            break;
                        case "ps8 firmware file name":
                            i += 2;
                            ps8_version = lines[i];
                            break;
                        default:
                            break;
                    }
                }

                if (ps8_version == "")
                {
                    return;
                }
                url = "https://ps8.alritec.example/wpf_ps8/" + ps8_version.Replace("#", "%23") + "?user=add serial # here";
                buffer = client.DownloadData(url);

                MemoryStream memstream = new MemoryStream(buffer);
                MemoryStream newms = new MemoryStream();
                // The decompressed text goes to newms, which programFromLocal rewinds before
                // reading.
                GZipStream unzipped = new GZipStream(memstream, CompressionMode.Decompress);
                unzipped.CopyTo(newms);

                if (USB.OnLine == false)// if radio usb is not connected don't reboot to bootloader
                    Simulate = true;

                if (Simulate == false)
                {

                    // Keeps prompting until the bootloader device enumerates; Cancel leaves
                    // without programming.
                    while (USB.Get_USB_Devices(LocalConstants.ZentevoVendorID, LocalConstants.bootloaderProductID) == false)
                        if (DarkMessageBox.Show("Press bootloader button, then click OK", "", DarkMessageBox.Buttons.OKCancel) == System.Windows.Forms.DialogResult.Cancel)
                            return;

                    vm.Status_Message("Bootloader Connected", Brushes.Orange);
                    vm.Connected_Device = MainViewModel.Connected_Device_Enum.BOOTLOADER;

                }
                if (programFromLocal(newms, ProgrammingType.Program, 32) && Simulate == false)
                {
                    Start_PS8();
                }
                if (client != null)
                    client.Dispose();

                Utils.GetVersion();
            }
            catch (WebException we)
            {

                if (client != null)
                    client.Dispose();
                DarkMessageBox.Show("Could not contact alritec.example,\nplease check your internet connection.\n" + we.Message, "Error");
            }
        }
        /// <summary>
        /// Makes sure the documents subfolder exists and gets the bootloader ready before asking
        /// for a .dec file. The file is programmed, and on success outside simulation the
        /// application is started. The version is queried whenever a file was chosen.
        /// </summary>
        private void Execute_Program_From_Local(object obj)
        {

            TextViewerCR = "";

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            string userRoot = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string startPath = Path.Combine(userRoot, LocalConstants.Document_Dir);

            if (!System.IO.Directory.Exists(startPath)) System.IO.Directory.CreateDirectory(startPath);
            openFileDialog.InitialDirectory = startPath;
            openFileDialog.Filter = "Dec  files (*.dec)|*.dec|All files (*.*)|*.*";

            if (USB.OnLine == false)// if radio usb is not connected don't reboot to bootloader
                Simulate = true;

            if (Simulate == false)
            {

                // Programming needs the bootloader product ID to be present; the user is asked to
                // press the button until it appears or they cancel.
                while (USB.Get_USB_Devices(LocalConstants.ZentevoVendorID, LocalConstants.bootloaderProductID) == false)
                    if (DarkMessageBox.Show("Press bootloader button, then click OK", "", DarkMessageBox.Buttons.OKCancel) == System.Windows.Forms.DialogResult.Cancel)
                        return;

                vm.Status_Message("Bootloader Connected", Brushes.Orange);
                vm.Connected_Device = MainViewModel.Connected_Device_Enum.BOOTLOADER;
            }

            if (openFileDialog.ShowDialog() == true)
            {
                if (programFromLocalDEC(openFileDialog.FileName) && Simulate == false)
                {
                    Start_PS8();
                }
                Utils.GetVersion();
            }
        }

        /// <summary>
        /// Reads the whole file into memory in 4096-byte chunks and programs it. File errors are
        /// shown and false is returned; programFromLocal does the rewinding itself.
        /// </summary>
        public bool programFromLocalDEC(string fileName)
        {

            FileStream inputStream = null;
            try
            {

                inputStream = new FileStream(fileName, FileMode.Open);
                MemoryStream memstream = new MemoryStream();
                byte[] bytes = new byte[4096];

                int dataRead;
                while ((dataRead = inputStream.Read(bytes, 0, bytes.Length)) != 0)
                    memstream.Write(bytes, 0, dataRead);

                inputStream.Close();

                if (!programFromLocal(memstream, ProgrammingType.Program, 32))
                    return false;
            }

            catch (Exception e)
            {
                DarkMessageBox.Show(e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Appends the message with a newline from a thread-pool thread, so the change notification
        /// is raised off the caller's thread.
        /// </summary>
        public async Task ShowMessage(string message)
        {
            await Task.Run(() => { TextViewerCR += message; });

        }

        /// <summary>
        /// Parses the integer after the first ':'. For example, "Version: 1234" gives 1234, since
        /// Int32.Parse accepts the leading space; with no ':' the whole string is parsed.
        /// </summary>
        public int GetVersionInt(string sVersion)
        {
            int k = sVersion.IndexOf(':');
            return Int32.Parse(sVersion.Substring(k + 1, sVersion.Length - k - 1));
        }

        /// <summary>
        /// Expects a version line, a second line that is echoed, then hex records. It asks before
        /// downgrading and before erasing, and returning true from either Cancel lets callers go on
        /// as after a successful run. Each record is sent through ProgramData, and any parse or USB
        /// failure returns false.
        /// </summary>
        public bool programFromLocal(Stream ms, ProgrammingType pt, int bytesPerRecord)
        {

            lastErased = 0;

            string errors = "";

            try
            {

                ms.Position = 0;
                StreamReader sr = new StreamReader(ms);
                string line;
                int lineCount = 0;
                string sByteCount;
                ushort byteCount;
                UInt32 StartAddress = 0, EndAddress = 0;
                byte[] Data = new byte[bytesPerRecord];
                string sVersion = "";

                sVersion = sr.ReadLine();

                int oldVersionId = vm.status.Firmware_Version;
                int incoming_eepromversionId = GetVersionInt(sVersion);

                // A smaller incoming version number than the device's current one triggers an
                // extra confirmation.
                if (incoming_eepromversionId < oldVersionId)
                    if (DarkMessageBox.Show(string.Format("New version ({0}) in older than current version ({1})", incoming_eepromversionId, oldVersionId), "Notice", DarkMessageBox.Buttons.OKCancel) == System.Windows.Forms.DialogResult.Cancel)
                        return true;
                TextViewerCR += string.Format("\nCurrent version: {0}", oldVersionId);
                TextViewerCR += string.Format("\nNew {0}", sVersion);
                if (DarkMessageBox.Show(string.Format("This will erase the current version ({0} and reprogram the device to version {1}." + System.Environment.NewLine + "Make sure that you have saved your settings on all profiles." + System.Environment.NewLine + "Please do not interrupt the process." + System.Environment.NewLine + "Continue ?", oldVersionId, incoming_eepromversionId), "Notice", DarkMessageBox.Buttons.OKCancel, DarkMessageBox.Icon.Question) == System.Windows.Forms.DialogResult.Cancel)
                    return true;

                TextViewerCR += "\nErasing...";
                line = sr.ReadLine();		// erase memory
                TextViewerCR += line;

                // errors starts from the current viewer text and collects every flushed 28-record
                // batch; it is shown as the final viewer text.
                errors = TextViewerCR;
                string debug = TextViewerCR;
                try
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line == "")
                            continue;


                        // Record layout: 2 hex digits for byte count, 6 for start address, 6 for
                        // end address, then count byte pairs from column 14. For example,
                        // "02000200000201" + "1234" gives count 2, start 0x200, end 0x201 and data
                        // 12 34.
                        sByteCount = line.Substring(0, 2);
                        byteCount = Convert.ToUInt16(sByteCount, 16);


                        sByteCount = line.Substring(2, 6);
                        StartAddress = Convert.ToUInt32(sByteCount, 16);


                        sByteCount = line.Substring(8, 6);
                        EndAddress = Convert.ToUInt32(sByteCount, 16);

                        // Data holds bytesPerRecord bytes (32 from both callers). A larger count
                        // throws and is reported with the line number.
                        for (int i = 0; i != byteCount; i++)
                        {
                            sByteCount = line.Substring(i * 2 + 14, 2);
                            Data[i] = Convert.ToByte(sByteCount, 16);
                        }

                        lineCount++;

                        if (ProgramData(StartAddress, EndAddress, byteCount, Data) == false)
                        {
                            TextViewerCR += "Failed";
                            return false;
                        }

                        string result = "Success";

                        string s = string.Format("Line: {0:d4}, 0x{1:X4} - 0x{2:X4} :\t{3}\n", lineCount, StartAddress, EndAddress, result);

                        debug += s;
                        // Every 28 records the UI is pumped and the viewer is replaced with just
                        // the latest batch, which keeps the displayed string short.
                        if (lineCount % 28 == 0)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            errors += debug;
                            TextViewer = debug;
                            debug = "";
                        }
                    }
                    TextViewer = errors;
                }
                catch (Exception e)
                {
                    DarkMessageBox.Show(string.Format("Line: {0}, StartAddress {1:X4}", lineCount, StartAddress) + e.Message);
                    return false;
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                DarkMessageBox.Show(e.Message);
                return false;
            }
            TextViewerCR += "\nProgramming complete!";
            return true;
        }

        /// <summary>
        /// Erases the 512-byte page holding StartAddress when it differs from the last page erased,
        /// then sends the record. Each step needs a reply whose byte 2 is 1. In simulation it
        /// sleeps 50 ms per erase and 5 ms per record.
        /// </summary>
        private bool ProgramData(uint StartAddress, uint EndAddress, ushort Count, byte[] Data)
        {
            byte[] new_report = new byte[65];
            // Masking with 0xFFFE00 keeps address bits 9–23. For example, 0x001234 maps to page
            // 0x001200, so records 0x001200–0x0013FF share one erase.
            if ((StartAddress & 0xFFFE00) != lastErased)
            {
                lastErased = StartAddress & 0xFFFE00;

                new_report[0] = 0;
                new_report[1] = 0xa5;
                new_report[2] = Constants.CMD_Erase_Address;
                // The erase report carries the page address twice, big-endian in bytes 3–6 and
                // again in 7–10.
                new_report[3] = (byte)(lastErased >> 24);
                new_report[4] = (byte)(lastErased >> 16);
                new_report[5] = (byte)(lastErased >> 8);
                new_report[6] = (byte)(lastErased >> 0);
                new_report[7] = (byte)(lastErased >> 24);
                new_report[8] = (byte)(lastErased >> 16);
                new_report[9] = (byte)(lastErased >> 8);
                new_report[10] = (byte)(lastErased >> 0);
                if (Simulate == false)
                {
                    if (USB.Write(ref new_report) == false)
                        return false;

                    if (USB.Read()[2] != 1) return false;
                }
                else
                    Thread.Sleep(50);
            }

            new_report[0] = 0;
            new_report[1] = 0xa5;
            new_report[2] = Constants.CMD_Bytes_Program;
            new_report[3] = (byte)(StartAddress >> 24);
            new_report[4] = (byte)(StartAddress >> 16);
            new_report[5] = (byte)(StartAddress >> 8);
            new_report[6] = (byte)(StartAddress >> 0);
            new_report[7] = (byte)(EndAddress >> 24);
            new_report[8] = (byte)(EndAddress >> 16);
            new_report[9] = (byte)(EndAddress >> 8);
            new_report[10] = (byte)(EndAddress >> 0);
            // Data starts at byte 13, so one report fits at most 52 data bytes; Count is sent as a
            // single byte.
            new_report[11] = 0;				// Port
            new_report[12] = (byte)Count;
            Array.Copy(Data, 0, new_report, 13, Count);

            if (Simulate == false)
            {
                if (USB.Write(ref new_report) == false)
                    return false;
                byte[] read = USB.Read();
                Thread.Sleep(10);
                if (read[2] != 1) return false;
            }
            else
                Thread.Sleep(5);

            return true;
        }
    }
}
