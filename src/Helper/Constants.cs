/*
 * Shared fixed values: one-byte command codes for byte 2 of each 65-byte USB packet, gain and
 * delay limits, settings-image sizes in device memory, and EQ band frequencies. Every packet built
 * in Utils starts with CMD_REPORT_ID in byte 0 and CMD_START in byte 1, followed by one of the
 * CMD_ codes.
 */
using DSP8_50_MVVM.ViewModel;

namespace DSP8_50_MVVM.Helper
{
    public static class Constants
    {
        internal const double Delay_Small_Change = 0.01;
        internal const int MaxDelay = 576;
        /// <summary>
        /// One report-ID byte plus a 64-byte payload: Utils puts CMD_REPORT_ID in byte 0 and copies
        /// data blocks of 64 bytes into bytes 1 to 64.
        /// </summary>
        public const int USB_PACKET_SIZE = 65;
        public const byte CMD_REPORT_ID = 0;
        public const byte CMD_LABELS_W = 27;
        public const byte CMD_STATUS_R = 36;
        public const byte CMD_GLOBAL_W = 39;
        public const byte CMD_GET_DIRTY = 0xa1;
        public const byte CMD_ENABLE_SERIAL = 0xa2;
        public const byte CMD_ENABLE_MUTES = 0xa3;
        public const byte CMD_BT_READ = 0xa4;
        public const byte CMD_JMP_MAIN = 0xa7;
        public const byte CMD_UPDATE_BT_REMOTE = 0xa8;
        public const byte ACK_OK = 0xa9;
        /// <summary>
        /// Utils.Erase_4K_Sectors sends this with a 24-bit start address in bytes 3 to 5, high byte
        /// first, and the sector count in byte 6.
        /// </summary>
        public const byte CMD_ERASE_EE_SECTOR = 0xa9;               //169.  Erases 4k of data.
        public const byte CMD_SET_EQ_RELATIVE = 0xae;
        /// <summary>
        /// For this and CMD_GET_MEMORY_BLOCK_EX, Utils puts a 24-bit address in bytes 3 to 5 and a
        /// 24-bit length in bytes 6 to 8, high byte first, and the data then moves in 64-byte
        /// blocks, each acknowledged.
        /// </summary>
        public const byte CMD_SET_MEMORY_BLOCK_EX = 0xaf;
        public const byte CMD_GET_MEMORY_BLOCK_EX = 0xb0;
        public const byte CMD_MUTE_ALL = 0xba;
        public const byte CMD_SET_REMOTE_PW = 0xc0;
        public const byte CMD_SYNC_SETTINGS = 0xc9;
        public const byte CMD_SAVE_SETTINGS = 0xca;
        public const byte CMD_OUTPUT_INVERT = 0xce;
        public const byte CMD_SET_AM = 0xcf;                        //Set Master volume.
        public const byte CMD_SELECT_PROFILE = 0xd1;
        public const byte CMD_SET_DELAY = 0xd3;                     //211.
        public const byte CMD_SET_PEQ = 0xd4;
        public const byte CMD_SET_MIXER = 0xd5;
        public const byte CMD_SET_PEQ_PARAMETER = 0xdf;
        public const byte CMD_FILTER_TRANSPOSED_CHAN = 0xd8;
        public const byte CMD_SPDIF = 0xc2;
        public const byte CMD_ACK = 0xcc;
        public const byte CMD_START = 0xa5;
        public const byte CMD_FADER_ASSIGNMENT = 0xb9;
        public const byte CMD_JMP_BOOTLOADER = 0xdd;
        public const byte CMD_TEST_1 = 0xbe;
        public const byte CMD_READ_METERS = 0xe3;
        public const byte CMD_CODEC_AOUT = 0xe7;
        public const byte CMD_CODEC_AIN = 0xe8;
        public const byte CMD_SET_PARAMETRIC_MASK = 0xec;
        public const byte CMD_INPUT_INVERT = 0xed;
        public const byte CMD_FADER = 0xef;
        public const byte CMD_Erase_Address = 1;
        public const byte CMD_CODEC_R = 8;
        public const byte CMD_Bytes_Program = 17;
        public const byte CMD_Bytes_Verify = 18;
        public const byte CMD_START_APP = 19;
        public const byte CMD_AUDIO_MGR_R = 20;
        public const byte CMD_CROSSOVER_R = 22;
        public const byte CMD_CROSSOVER_W = 23;
        public const byte CMD_MIXER_R = 24;
        public const byte CMD_LABELS_R = 26;
        public const byte CMD_DELAY_R = 30;
        public const byte CMD_PEQ_R = 32;
        public const byte CMD_GLOBAL_R = 38;
        public const byte CMD_PEQ_DATA_R = 40;
        /// <summary>
        /// 222 is 0xde; Utils.GetVersion reads the version text from bytes 3 to 8 of the reply and
        /// the serial from bytes 12 to 15.
        /// </summary>
        public const byte CMD_GET_VERSION = 222;

        internal const double Master_Gain_Max = 10;                 //Obsolete....
        internal const double Master_Gain_Min = -99;                //Obsolete...
        internal const double Output_Gain_Max = 0;
        internal const double Trim_Gain_Max = 0;
        internal const double Output_Gain_Min = -60;
        internal const double Input_Gain_Max = 12;
        internal const double Input_Gain_Min = -64;

        internal const string Document_Dir = "PS8";
        /// <summary>
        /// 6144 bytes is exactly 96 blocks of 64, so ReadBlocks and WriteBlocks, which move only
        /// whole 64-byte blocks, cover an array of this size with nothing left over.
        /// </summary>
        public const int FLASH_SETTINGS_SIZE = 0x1800;                  //(6144)  Larger than actual structure used for expansion planning.
        /// <summary>
        /// Two 4K sectors span 8192 bytes, enough to cover FLASH_SETTINGS_SIZE.
        /// </summary>
        public const int ERASE_4K_SECTORS = 0x2;
        public const int Get_Struct_Delay = 30;
        public const int Get_EQ_Band_Delay = 30;

        /// <summary>
        /// Static fields rather than constants, so these counts can be reassigned at run time.
        /// </summary>
        internal static int OUTPUT_CHANNELS = 8;
        internal static int INPUT_CHANNELS = 6;

        /// <summary>
        /// 31 entries from 20 to 20000, one per EQ band; Utils.Init_Dirty fetches bands 0 to 30,
        /// and PSC_Dirty has one flag for each.
        /// </summary>
        internal static double[] ThirdOctaveFreq = new double[] {
            20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500,
            630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000,
            10000, 12500, 16000, 20000
        };
        internal static double EQ_Max_Gain = 15;
        internal static double EQ_Min_Gain = -24;
        internal static double default_q = 4.31847;
        internal static int PLOT_POINTS = 512;

    }
}
