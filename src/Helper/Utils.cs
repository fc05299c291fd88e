/*
 * Static helpers that talk to the device over USB and also handle zipped settings images and
 * logging. Every command is a 65-byte packet with the report ID in byte 0, CMD_START in byte 1 and
 * the command in byte 2. Most calls succeed only when USB.Write succeeds and USB.GetAck returns 0.
 * Get_Dirty asks the device which settings blocks changed, Find_Dirty turns the reply's bit flags
 * into PSC_Dirty values, and Dirty_Utils refetches each one; Init_Dirty fetches every block
 * instead. The static vm and log_file_stream must be set before these methods run, since status,
 * debug text and log lines go through them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Windows.Media;
using System.Xml.Serialization;
using DSP8_50_MVVM.Model;
using DSP8_50_MVVM.ViewModel;

//
// Containes all the helper functions used by the PS8.
//
namespace DSP8_50_MVVM.Helper
{
    internal static class Utils
    {
        /// <summary>
        /// Both are set from outside this class; vm must be assigned before any method that reports
        /// status or fetches settings runs.
        /// </summary>
        public static MainView mainview;
        public static MainViewModel vm;
        /// <summary>
        /// Must be open before Write_Log_file, Init_Dirty or anything else that logs is called;
        /// Init_Dirty flushes it when it finishes.
        /// </summary>
        internal static StreamWriter log_file_stream;
        internal static bool bDirty = false;
        static Stopwatch log_watch = new Stopwatch();
        /// <summary>
        /// Holds a copy of the whole compressed buffer last passed to UnZip_MemoryStream_to_Stream.
        /// </summary>
        private static byte[] CompareArray;
        static Stopwatch message_stopwatch = new Stopwatch();

        /// <summary>
        /// Get_Dirty accepts only a reply whose length byte is 7; 7 bytes give 56 flag bits, which
        /// covers the 48 named PSC_Dirty flags before End_Dirty.
        /// </summary>
        private const int Dirty_Array_Size = 7;


        /// <summary>
        /// Adds the first length bytes modulo 256, then inverts the bits. Example: 0x00, 0xA5, 0xB0
        /// sum to 0x155, which is kept as 0x55 and inverted to 0xAA; a length of 0 gives 0xFF.
        /// </summary>
        public static byte CalcChecksum(byte[] b, int length)
        {
            byte checksum = 0;
            for (int i = 0; i != length; i++)
            {
                checksum += b[i];
            }

            checksum = (byte)~checksum;
            return checksum;
        }

        /// <summary>
        /// Wraps the whole of streamIn, whatever its position, as a single entry named Image.xml.
        /// leaveOpen is true so MS_out stays usable after the archive is disposed. The dispose must
        /// come before the return because it finishes writing the archive into MS_out.
        /// </summary>
        public static MemoryStream Zip(MemoryStream streamIn)
        {
            MemoryStream MS_out = new MemoryStream();
            ZipArchive archive = new ZipArchive(MS_out, ZipArchiveMode.Create, true);

            using (BinaryWriter writer = new BinaryWriter(archive.CreateEntry("Image.xml").Open()))
            {
                writer.Write(streamIn.ToArray());
                writer.Flush();
                writer.Close();
            }

            archive.Dispose();
            return MS_out;
        }

        /// <summary>
        /// Only the last entry's stream survives the loop: an archive with several entries yields
        /// just the last one, and an archive with none yields an empty stream. After CopyTo the
        /// result is positioned at its end, so a reader must seek to 0 first.
        /// </summary>
        public static MemoryStream UnZip(ref byte[] b)
        {
            MemoryStream MS_in = new MemoryStream(b);
            Stream returnStream = new MemoryStream();

            ZipArchive archive = new ZipArchive(MS_in);

            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                returnStream = entry.Open();
            }

            MemoryStream RetVal = new MemoryStream();
            returnStream.CopyTo(RetVal);

            return RetVal;
        }

        /// <summary>
        /// Returns the entry's own decompressing stream, which reads through the archive over b,
        /// rather than a copy; the archive is not disposed here, so that stream stays readable.
        /// </summary>
        public static Stream UnZip_Array_to_Stream(ref byte[] b)
        {
            MemoryStream MS_in = new MemoryStream(b);
            Stream returnStream = new MemoryStream();

            ZipArchive archive = new ZipArchive(MS_in);

            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                returnStream = entry.Open();
            }

            return returnStream;
        }


        /// <summary>
        /// Same as UnZip but reads from an existing stream; the returned copy is again positioned
        /// at its end.
        /// </summary>
        public static MemoryStream Unzip_MemoryStream_to_MemoryStream(MemoryStream data)
        {
            Stream returnStream = new MemoryStream();

            ZipArchive archive = new ZipArchive(data);

            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                returnStream = entry.Open();
            }

            MemoryStream RetVal = new MemoryStream();
            returnStream.CopyTo(RetVal);

            return RetVal;
        }

        /// <summary>
        /// Like UnZip_Array_to_Stream, this returns the last entry's live stream, and it also keeps
        /// a copy of data's bytes in CompareArray.
        /// </summary>
        public static Stream UnZip_MemoryStream_to_Stream(MemoryStream data)
        {
            Stream returnStream = new MemoryStream();
            ZipArchive archive = new ZipArchive(data);

            CompareArray = data.ToArray();

            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                returnStream = entry.Open();
            }

            return returnStream;
        }

        /// <summary>
        /// Copies the stream's full contents into an array of exactly size bytes. A shorter stream
        /// leaves the tail at zero, so 100 bytes into size 128 leaves bytes 100 to 127 at 0; a
        /// longer stream makes Array.Copy throw.
        /// </summary>
        public static byte[] StreamToByteArray2(MemoryStream stream, int size)
        {
            byte[] bArray = stream.ToArray();
            byte[] TempArray = new byte[size];
            Array.Copy(bArray, TempArray, bArray.Length);
            return TempArray;
        }

        /// <summary>
        /// Rewinds input and reads it in chunks of size * 4 bytes into a temporary stream. It then
        /// copies into a size-byte array, with the same zero padding and the same throw when the
        /// data is longer than size.
        /// </summary>
        internal static byte[] StreamToByteArray(MemoryStream input, int size)
        {
            byte[] read = new byte[size * 4];
            byte[] bByteArray = new byte[size];

            input.Seek(0, SeekOrigin.Begin);

            using (MemoryStream ms = new MemoryStream())
            {
                int count;
                while ((count = input.Read(read, 0, read.Length)) > 0)
                {
                    ms.Write(read, 0, count);
                }
                byte[] bArray = ms.ToArray();

                Array.Copy(bArray, bByteArray, bArray.Length);
                return bByteArray;
            }
        }

        //
        // Allow the PS8 access to the serial port.
        //
        public static bool Enable_COM_1(bool enable)
        {
            // When offline, no packet is sent and false is returned.
            if (!USB.OnLine)
            {
                return false;
            }

            byte[] pout = new byte[Constants.USB_PACKET_SIZE];
            pout[0] = Constants.CMD_REPORT_ID;
            pout[1] = Constants.CMD_START;
            pout[2] = Constants.CMD_ENABLE_SERIAL;
            // Byte 3 is 1 to enable and 0 to disable.
            pout[3] = enable ? (byte)1 : (byte)0;

            if (!USB.Write(ref pout)) return false;

            if (USB.GetAck() != 0) return false;
            return true;
        }

        /// <summary>
        /// Reads size flag bytes starting at dirty[4], low bit first, so flag number = byte offset
        /// * 8 + bit. Example: dirty[4] = 0x01 gives index 0, Turn_On_Delay_Dirty, and dirty[5] =
        /// 0x40 gives 8 + 6 = 14, EQ_Band_Dirty_0. Indexes are pushed in rising order, so popping
        /// returns the highest first. dirty must hold at least size + 4 bytes.
        /// </summary>
        internal static Stack<PSC_Dirty> Find_Dirty(int size, ref byte[] dirty)
        {
            Stack<PSC_Dirty> retStack = new Stack<PSC_Dirty>();
            byte TestMask = 0;
            int i;
            int index = 0;

            for (i = 0; i != size; i++)
            {
                for (int j = 0; j != 8; j++)
                {
                    TestMask = (byte)(1 << j);          //Form a mask for each bit.
                    if ((dirty[i + 4] & TestMask) != 0)         //i + 4 bacause the in the dirty packet the dirty array starts at index 4.
                    {                                   //Mask each bit, in each byte, until we get a 1.
                        retStack.Push((PSC_Dirty)index);
                    }
                    index++;
                }
            }

            return retStack;
        }

        //
        // Given a string val, write it to the log file with a timestamp.
        //
        internal static void Write_Log_file(string val, bool restart = false)
        {
            if (!log_watch.IsRunning) log_watch.Start();
            if (restart) log_watch.Restart();

            // Padding to 40 characters lines up the elapsed column. Elapsed is seconds since the
            // first call or the last restart; restart zeroes the watch before this line is
            // written.
            val = val.PadRight(40);
            log_file_stream.WriteLine($"{val} Elapsed: {(log_watch.ElapsedMilliseconds / 1000.0)}\t{DateTime.Now}");
        }


        /// <summary>
        /// This pulls every settings block from the device in order and only then refreshes the
        /// view. The timer mute stays disabled throughout and is turned back on even after an
        /// exception, which is logged and makes the result false.
        /// </summary>
        internal static bool Init_Dirty()
        {
            bool result = true;
            vm.enable_timer_mute = false;
            vm.Debug_TextViewer = "";
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                Dirty_Utils.Get_Global(Debugger.IsAttached);
                Dirty_Utils.Get_Codec(Debugger.IsAttached);
                Dirty_Utils.Get_Mixer();

                // 31 bands, indexes 0 to 30, matching EQ_Band_Dirty_0 to EQ_Band_Dirty_30 and the
                // 31 ThirdOctaveFreq entries.
                for (int index = 0; index != 31; index++)
                    Dirty_Utils.Get_EQ_Band(index);
                Write_Log_file("Exiting Get_EQ_Band()");


                Dirty_Utils.Get_Delay();
                Dirty_Utils.Get_Crossover();
                Dirty_Utils.Get_EQ_Global();
                Dirty_Utils.Get_Audio_Manager();

                vm.UpdateAll();
                ComputeResponse.ComputePeqGains(-1);
            }
            catch (Exception e)
            {
                Write_Log_file("Init_Dirty() " + e.Message);
                result = false;
            }

            stopwatch.Stop();
            vm.enable_timer_mute = true;
            if (Debugger.IsAttached)
                vm.Debug_TextViewer += $"Total Time {stopwatch.ElapsedMilliseconds}ms\r";
            Write_Log_file("Finished with Dirty_Utils()");

            // Flushed so that everything logged during this run is written out to the file.
            log_file_stream.Flush();
            // Runs outside the try, so the bands are refreshed even when a fetch failed.
            vm.peq.UpdateBands();
            return result;

        }



        internal static bool Get_Dirty(bool clear_dirty = false)
        {
            if (!USB.OnLine) return false;

            byte[] pout = new byte[Constants.USB_PACKET_SIZE];
            pout[0] = Constants.CMD_REPORT_ID;
            pout[1] = Constants.CMD_START;
            pout[2] = Constants.CMD_GET_DIRTY;
            pout[3] = clear_dirty ? (byte)1 : (byte)0;                    // Don't clear dirty bits, just let us peek at them.

            if (!USB.Write(ref pout))
                return false;
            byte[] returnPacket = USB.Read();
            if (returnPacket == null) return false;

            // Byte 3 of the reply is the length of the flag array that starts at byte 4. Any
            // length other than 7 returns false before the timer mute or debug text is touched.
            int len = returnPacket[3];
            if (len != Dirty_Array_Size) return false;

            vm.enable_timer_mute = false;
            vm.Debug_TextViewer = "";

            // Dumps the header and flag bytes as hex, eight per line, stopping after byte 3 +
            // length or at the packet end. With length 7 that is 11 bytes: a line of 8, then a
            // line of 3.
            int index = 0;
            bool done = false;
            for (int i = 0; i != 8 && !done; i++)
            {
                for (int j = 0; j != 8; j++)
                {
                    vm.Debug_TextViewer += $"0x{returnPacket[index++]:x2} ";
                    if (index == returnPacket[3] + 4 || index == returnPacket.Length)
                    {
                        done = true;
                        break;
                    }
                }
                if (!done)
                    vm.Debug_TextViewer += "\r";
            }

            vm.Debug_TextViewer += "\r";

            // Popping handles the highest flag first, so Global_Dirty (47) is fetched before
            // Master_Volume_Dirty (45) and before any EQ band.
            Stack<PSC_Dirty> DirtyStack = Find_Dirty(len, ref returnPacket);
            while (DirtyStack.Count > 0)
            {
                PSC_Dirty val = DirtyStack.Pop();
                // Flags with no case here fetch nothing but still refresh the parametric controls
                // and add a debug line. These include Turn_On_Delay_Dirty, the Mixer_Output_Dirty
                // values, Fader_Dirty and any unnamed bit position.
                switch (val)
                {
                    case PSC_Dirty.Global_Dirty: Dirty_Utils.Get_Global(); break;
                    case PSC_Dirty.Master_Volume_Dirty: Dirty_Utils.Get_Audio_Manager(); break;
                    case PSC_Dirty.Delay_In_Dirty: Dirty_Utils.Get_Delay(); break;
                    case PSC_Dirty.Codec_Dirty: Dirty_Utils.Get_Codec(); break;
                    case PSC_Dirty.Crossover_HP_CH_Dirty: Dirty_Utils.Get_Crossover(); break;
                    case PSC_Dirty.EQ_Global_Dirty: Dirty_Utils.Get_EQ_Global(); break;
                    case PSC_Dirty.EQ_Band_Dirty_0: Dirty_Utils.Get_EQ_Band(0); break;
                    case PSC_Dirty.EQ_Band_Dirty_1: Dirty_Utils.Get_EQ_Band(1); break;
                    case PSC_Dirty.EQ_Band_Dirty_2: Dirty_Utils.Get_EQ_Band(2); break;
                    case PSC_Dirty.EQ_Band_Dirty_3: Dirty_Utils.Get_EQ_Band(3); break;
                    case PSC_Dirty.EQ_Band_Dirty_4: Dirty_Utils.Get_EQ_Band(4); break;
                    case PSC_Dirty.EQ_Band_Dirty_5: Dirty_Utils.Get_EQ_Band(5); break;
                    case PSC_Dirty.EQ_Band_Dirty_6: Dirty_Utils.Get_EQ_Band(6); break;
                    case PSC_Dirty.EQ_Band_Dirty_7: Dirty_Utils.Get_EQ_Band(7); break;
                    case PSC_Dirty.EQ_Band_Dirty_8: Dirty_Utils.Get_EQ_Band(8); break;
                    case PSC_Dirty.EQ_Band_Dirty_9: Dirty_Utils.Get_EQ_Band(9); break;
                    case PSC_Dirty.EQ_Band_Dirty_10: Dirty_Utils.Get_EQ_Band(10); break;
                    case PSC_Dirty.EQ_Band_Dirty_11: Dirty_Utils.Get_EQ_Band(11); break;
                    case PSC_Dirty.EQ_Band_Dirty_12: Dirty_Utils.Get_EQ_Band(12); break;
                    case PSC_Dirty.EQ_Band_Dirty_13: Dirty_Utils.Get_EQ_Band(13); break;
                    case PSC_Dirty.EQ_Band_Dirty_14: Dirty_Utils.Get_EQ_Band(14); break;
                    case PSC_Dirty.EQ_Band_Dirty_15: Dirty_Utils.Get_EQ_Band(15); break;
                    case PSC_Dirty.EQ_Band_Dirty_16: Dirty_Utils.Get_EQ_Band(16); break;
                    case PSC_Dirty.EQ_Band_Dirty_17: Dirty_Utils.Get_EQ_Band(17); break;
                    case PSC_Dirty.EQ_Band_Dirty_18: Dirty_Utils.Get_EQ_Band(18); break;
                    case PSC_Dirty.EQ_Band_Dirty_19: Dirty_Utils.Get_EQ_Band(19); break;
                    case PSC_Dirty.EQ_Band_Dirty_20: Dirty_Utils.Get_EQ_Band(20); break;
                    case PSC_Dirty.EQ_Band_Dirty_21: Dirty_Utils.Get_EQ_Band(21); break;
                    case PSC_Dirty.EQ_Band_Dirty_22: Dirty_Utils.Get_EQ_Band(22); break;
                    case PSC_Dirty.EQ_Band_Dirty_23: Dirty_Utils.Get_EQ_Band(23); break;
                    case PSC_Dirty.EQ_Band_Dirty_24: Dirty_Utils.Get_EQ_Band(24); break;
                    case PSC_Dirty.EQ_Band_Dirty_25: Dirty_Utils.Get_EQ_Band(25); break;
                    case PSC_Dirty.EQ_Band_Dirty_26: Dirty_Utils.Get_EQ_Band(26); break;
                    case PSC_Dirty.EQ_Band_Dirty_27: Dirty_Utils.Get_EQ_Band(27); break;
                    case PSC_Dirty.EQ_Band_Dirty_28: Dirty_Utils.Get_EQ_Band(28); break;
                    case PSC_Dirty.EQ_Band_Dirty_29: Dirty_Utils.Get_EQ_Band(29); break;
                    case PSC_Dirty.EQ_Band_Dirty_30: Dirty_Utils.Get_EQ_Band(30); break;
                }

                vm.Update_parametric_controls();
                vm.Debug_TextViewer += $"\rFound {val} at index {(int)val}";
            }

            // Re-enabled only after every flagged block is fetched; the whole view and the PEQ
            // gains are then refreshed once.
            vm.enable_timer_mute = true;

            vm.UpdateAll();
            ComputeResponse.ComputePeqGains(-1);
            return true;
        }


        //
        // Starts and stops a stopwatch and displays a message for the amount of time elapsed.  Used for debug messages.
        //
        public static void Timed_Message(string message, bool start)
        {
            // start restarts the stopwatch from zero; otherwise the stopwatch is stopped, and its
            // elapsed time stays readable.
            if (start)
            {
                message_stopwatch.Restart();
            }
            else
            {
                message_stopwatch.Stop();
            }
        }

        /// <summary>
        /// Requests size bytes starting at address, then receives data.Length / 64 packets, copying
        /// bytes 1 to 64 of each into data and acknowledging each one. The block count comes from
        /// data, not from size. A data length that is not a multiple of 64 leaves its last partial
        /// block unfilled: 100 bytes gives 1 block, and bytes 64 to 99 stay as they were.
        /// </summary>
        public static bool ReadBlocks(int address, ref byte[] data, int size, bool bDisableTimeout)
        {
            if (!USB.Connected)
                return false;

            byte[] p_out = new byte[Constants.USB_PACKET_SIZE];
            byte[] returnPacket;

            int numBlocks = data.Length / 64;

            p_out[0] = Constants.CMD_REPORT_ID;
            p_out[1] = Constants.CMD_START;
            p_out[2] = Constants.CMD_GET_MEMORY_BLOCK_EX;
            // Address and size each go out as three bytes, high byte first, and any bits above 24
            // are dropped. Example: address 0x012345 gives 0x01, 0x23, 0x45.
            p_out[3] = (byte)(address >> 16);
            p_out[4] = (byte)(address >> 8);
            p_out[5] = (byte)(address & 0xff);
            p_out[6] = (byte)(size >> 16);
            p_out[7] = (byte)(size >> 8);
            p_out[8] = (byte)(size & 0xff);
            // The checksum covers bytes 0 to 8; see CalcChecksum.
            p_out[9] = CalcChecksum(p_out, 9);

            if (!USB.Write(ref p_out))
            {
                vm.Status_Message("Timed Out at CMD_GET _MEMORY_BLOCK_EX", Brushes.Red);
                return false;
            }

            if (USB.GetAck() != 0) return false;

            for (int i = 0; i != numBlocks; i++)
            {
                returnPacket = USB.Read();
                if (returnPacket == null)
                {
                    vm.Status_Message($"Timed Out at address {address:x4}", Brushes.Red);
                    return false;
                }

                vm.Status_Message($"Address: {address:x4}");

                // Each block moves the address on by 64 for the status text, e.g. 0x0000, 0x0040,
                // 0x0080.
                address += 64;
                Array.Copy(returnPacket, 1, data, i * 64, 64);
                USB.SendAck();
            }

            return true;
        }

        /// <summary>
        /// Sends a start address and a sector count, each sector 4K per the command's note; the
        /// count is cast to one byte, so values above 255 wrap.
        /// </summary>
        public static bool Erase_4K_Sectors(int address, int sectors)
        {
            byte[] p_out = new byte[Constants.USB_PACKET_SIZE];

            p_out[0] = Constants.CMD_REPORT_ID;
            p_out[1] = Constants.CMD_START;
            p_out[2] = Constants.CMD_ERASE_EE_SECTOR;
            p_out[3] = (byte)(address >> 16);
            p_out[4] = (byte)(address >> 8);
            p_out[5] = (byte)(address & 0xff);
            p_out[6] = (byte)sectors;

            if (!USB.Write(ref p_out)) return false;
            if (USB.GetAck() != 0) return false;
            return true;
        }

        /// <summary>
        /// The header announces byteImage.Length as the total, WhichEE in byte 9 and the timeout
        /// flag in byte 10. Then byteImage.Length / 64 blocks follow. Each block reuses the same
        /// packet with its 64 data bytes in bytes 1 to 64, overwriting the header bytes. Each write
        /// needs an ack, and nothing is returned, so a failed write shows only as red status text.
        /// </summary>
        public static void WriteBlocks(int address, int size, int WhichEE, byte[] byteImage, bool disable_timeout)
        {
            int packetSize = 64;
            int byteImageIndex = 0;

            int numBlocks = byteImage.Length / packetSize;
            byte[] sendPacket = new byte[Constants.USB_PACKET_SIZE];

            sendPacket[0] = Constants.CMD_REPORT_ID;
            sendPacket[1] = Constants.CMD_START;
            sendPacket[2] = Constants.CMD_SET_MEMORY_BLOCK_EX;
            sendPacket[3] = (byte)(address >> 16);
            sendPacket[4] = (byte)(address >> 8);
            sendPacket[5] = (byte)(address & 0xff);
            sendPacket[6] = (byte)(byteImage.Length >> 16);
            sendPacket[7] = (byte)(byteImage.Length >> 8);
            sendPacket[8] = (byte)(byteImage.Length & 0xff);
            sendPacket[9] = (byte)WhichEE;
            sendPacket[10] = disable_timeout ? (byte)1 : (byte)0;

            if (!USB.Write(ref sendPacket))
                return;

            if (USB.GetAck() != 0) return;

            vm.Status_Message("");

            vm.Status_Message("");
            for (int i = 0; i != numBlocks; i++)
            {
                sendPacket[0] = Constants.CMD_REPORT_ID;
                Array.Copy(byteImage, byteImageIndex, sendPacket, 1, packetSize);
                System.Threading.Thread.Sleep(15);
                if (!USB.Write(ref sendPacket))
                {
                    vm.Status_Message("USB error at address: " + address.ToString("X4"), Brushes.Red);
                    return;
                }

                if (USB.GetAck() != 0) return;

                vm.Status_Message("Writing address 0x" + address.ToString("X4") );

                address += packetSize;
                byteImageIndex += packetSize;
            }
        }

        //
        // If the data[] array > 64 bytes, it is broken into separate packets.
        // Used for writes to the curvebank, 9bandPEQ, soundbank, and filterbank
        //
        public static bool SendHID_Struct(byte[] data)
        {
            if (!USB.Connected) return false;

            int length = data.Length;
            byte[] returnPacket = new byte[Constants.USB_PACKET_SIZE];

            // data must hold at least 65 bytes. Its first 65 bytes go out unchanged, so the caller
            // supplies the report ID, CMD_START and the command.
            Array.Copy(data, 0, returnPacket, 0, Constants.USB_PACKET_SIZE);

            if (!USB.Write(ref returnPacket))
                return false;

            if (USB.GetAck() != 0) return false;

            // The rest goes in 64-byte chunks in bytes 1 to 64, with byte 0 staying as data[0].
            // Example: 200 bytes sends bytes 0 to 64, then two chunks covering 65 to 192, then a
            // last packet carrying bytes 193 to 199 in its bytes 1 to 7.
            length -= Constants.USB_PACKET_SIZE;
            int packets = length / 64;
            int index = Constants.USB_PACKET_SIZE;

            if (packets < 1)
                return true;

            try
            {
                for (int i = 0; i != packets; i++)
                {
                    Array.Copy(data, index, returnPacket, 1, 64);
                    if( !USB.Write(ref returnPacket) )
                    {
                        return false;
                    }
                    if(USB.GetAck() != 0)
                    {
                        return false; 
                    } 
                    index += 64;
                    length -= 64;
                }

                if (length > 0)
                {
                    // Only the first length bytes change here; the bytes after them still hold the
                    // previous chunk.
                    Array.Copy(data, index, returnPacket, 1, length);
                    if (!USB.Write(ref returnPacket))
                    {
                        return false;
                    }
                    if(USB.GetAck() != 0)
                    {
                        return false; 
                    } 
                }

                return true;
            }
            catch
            {
                USB.Enabled = true;
                return false;
            }
        }

        /// <summary>
        /// Lines that start with # are skipped. A trailing comment is removed together with the
        /// spaces before it, so "a #x" and "a#x" become "a". A # at index 0 never reaches this cut.
        /// </summary>
        public static bool GetLine(StreamReader sr, ref string s)
        {
            // When the stream ends, s keeps the last line read, which may be a comment line, and
            // false is returned. A line with spaces before its #, such as "  #x", passes the
            // StartsWith test and comes back as an empty string.
            while (!sr.EndOfStream)
            {
                s = sr.ReadLine();

                if (!s.StartsWith("#"))
                {
                    //Remove any comments at the end of a line.
                    int index = s.IndexOf('#');
                    if (index > 0)
                    {
                        s = s.Remove(index).TrimEnd();
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Narrows the value to a 4-byte float and reverses the bytes, which gives high byte first
        /// on a little-endian machine. Example: 1.0 is 0x3F800000 and comes out as 3F 80 00 00.
        /// </summary>
        public static byte[] Double_To_Bytes(double val)
        {
            byte[] b = BitConverter.GetBytes((float)val);
            Array.Reverse(b);
            return b;
        }


        internal static bool GetVersion()
        {
            try
            {

                byte[] pout = new byte[Constants.USB_PACKET_SIZE];
                pout[0] = Constants.CMD_REPORT_ID;
                pout[1] = Constants.CMD_START;
                pout[2] = Constants.CMD_GET_VERSION;

                if (!USB.Write(ref pout))
                {
                    // On a failed write or read, the serial becomes "????" while the version keeps
                    // its old value.
                    vm.firmware.PS8_Serial = "????";
                    return false;
                }

                byte[] returnPacket = USB.Read();
                if (returnPacket == null)
                {
                    vm.firmware.PS8_Serial = "????";
                    return false;
                }
                
                // The version is 6 characters from bytes 3 to 8 and the serial is 4 characters
                // from bytes 12 to 15, both decoded with Encoding.Default.
                vm.firmware.PS8_Version = System.Text.Encoding.Default.GetString(returnPacket, 3, 6);
                vm.firmware.PS8_Serial = System.Text.Encoding.Default.GetString(returnPacket, 12, 4);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each value is a bit position in the flag array that Find_Dirty reads: value n is bit n %
        /// 8 of flag byte n / 8. Example: Master_Volume_Dirty is 45, which is bit 5 of flag byte 5.
        /// End_Dirty is 48, one past the last named flag.
        /// </summary>
        public enum PSC_Dirty
        {
            Turn_On_Delay_Dirty,
            Turn_Off_Delay_Dirty,
            Mixer_Output_Dirty_0,
            Mixer_Output_Dirty_1,
            Mixer_Output_Dirty_2,
            Mixer_Output_Dirty_3,
            Mixer_Output_Dirty_4,
            Mixer_Output_Dirty_5,
            Mixer_Output_Dirty_6,
            Mixer_Output_Dirty_7,
            Crossover_HP_CH_Dirty,
            Codec_Dirty,
            Delay_In_Dirty,
            EQ_Global_Dirty,
            EQ_Band_Dirty_0,
            EQ_Band_Dirty_1,
            EQ_Band_Dirty_2,
            EQ_Band_Dirty_3,
            EQ_Band_Dirty_4,
            EQ_Band_Dirty_5,
            EQ_Band_Dirty_6,
            EQ_Band_Dirty_7,
            EQ_Band_Dirty_8,
            EQ_Band_Dirty_9,
            EQ_Band_Dirty_10,
            EQ_Band_Dirty_11,
            EQ_Band_Dirty_12,
            EQ_Band_Dirty_13,
            EQ_Band_Dirty_14,
            EQ_Band_Dirty_15,
            EQ_Band_Dirty_16,
            EQ_Band_Dirty_17,
            EQ_Band_Dirty_18,
            EQ_Band_Dirty_19,
            EQ_Band_Dirty_20,
            EQ_Band_Dirty_21,
            EQ_Band_Dirty_22,
            EQ_Band_Dirty_23,
            EQ_Band_Dirty_24,
            EQ_Band_Dirty_25,
            EQ_Band_Dirty_26,
            EQ_Band_Dirty_27,
            EQ_Band_Dirty_28,
            EQ_Band_Dirty_29,
            EQ_Band_Dirty_30,
            Master_Volume_Dirty,
            Fader_Dirty,
            Global_Dirty,
            End_Dirty,
        }

    }
}
