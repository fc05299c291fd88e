using System;
using DSP8_50_MVVM.Model;

namespace DSP8_50_MVVM.Helper
{
    /// <summary>
    /// Reads the unit's settings blocks and hands each to the model that holds it. A request is
    /// [0, 0xA5, command, index, checksum]; the answer is [0, 0xA5, command, length, data...].
    /// </summary>
    internal static class Dirty_Utils
    {
        private static byte[] Get_Block(byte command, int index)
        {
            byte[] pout = new byte[Constants.USB_PACKET_SIZE];
            pout[0] = Constants.CMD_REPORT_ID;
            pout[1] = Constants.CMD_START;
            pout[2] = command;
            pout[3] = (byte)index;
            pout[4] = Utils.CalcChecksum(pout, 4);

            if (!USB.Write(ref pout))
                return null;
            return USB.Read();
        }

        /// <summary>
        /// The blocks with no model in this program are only shown, as hex, when debugging.
        /// </summary>
        private static void Show_Block(string name, byte[] block, bool debug)
        {
            if (!debug || block == null)
                return;

            string s = name + ":";
            for (int i = 0; i != Math.Min((int)block[3], block.Length - 4); i++)
                s += (i % 16 == 0 ? "\r" : " ") + $"0x{block[i + 4]:x2}";
            Utils.vm.Debug_TextViewer += s + "\r";
        }

        /// <summary>
        /// Reads a big-endian float, the inverse of Utils.Double_To_Bytes.
        /// </summary>
        internal static double Bytes_To_Double(byte[] b, int index)
        {
            byte[] f = new byte[4];
            Array.Copy(b, index, f, 0, 4);
            Array.Reverse(f);
            return BitConverter.ToSingle(f, 0);
        }

        internal static void Get_Global(bool debug = false)
        {
            Show_Block("Global", Get_Block(Constants.CMD_GLOBAL_R, 0), debug);
        }

        internal static void Get_Codec(bool debug = false)
        {
            Show_Block("Codec", Get_Block(Constants.CMD_CODEC_R, 0), debug);
        }

        internal static void Get_Mixer()
        {
            Get_Block(Constants.CMD_MIXER_R, 0);
        }

        internal static void Get_EQ_Global()
        {
            Get_Block(Constants.CMD_PEQ_R, 0);
        }

        internal static void Get_Audio_Manager()
        {
            Get_Block(Constants.CMD_AUDIO_MGR_R, 0);
        }

        /// <summary>
        /// The band's eight gains, one float per output channel.
        /// </summary>
        internal static void Get_EQ_Band(int band)
        {
            byte[] block = Get_Block(Constants.CMD_PEQ_DATA_R, band);
            if (block == null)
                return;

            for (int channel = 0; channel != 8; channel++)
                ComputeResponse.peq_f_q_g_collection[band].gain[channel] = Bytes_To_Double(block, 4 + channel * 4);
        }

        /// <summary>
        /// Eight UInt16 delays in samples, then the polarity byte.
        /// </summary>
        internal static void Get_Delay()
        {
            byte[] block = Get_Block(Constants.CMD_DELAY_R, 0);
            if (block == null)
                return;

            Delay_Eight delay = Utils.vm.delay_eight;
            for (int channel = 0; channel != 8; channel++)
                delay._samples[channel] = (block[4 + channel * 2] << 8) | block[5 + channel * 2];
            delay.Set_Phase(block[20]);
        }

        internal static void Get_Crossover()
        {
            for (int channel = 0; channel != 8; channel++)
                Utils.vm.crossovers[channel].Set_Block(Get_Block(Constants.CMD_CROSSOVER_R, channel));
        }
    }
}
