/*
 * Build-time constants for one customer's unit: the folder name, the configuration and project
 * names, the default preset file name, the file version number, the note shown to the user, and
 * the USB HID product IDs for the unit and its bootloader.
 */
namespace DSP8_50_MVVM.Customer
{
    /// <summary>
    /// Customer specified.
    /// A particular Customer has one and only one constants file.
    /// </summary>
    class LocalConstants
	{
		#region					// Operating system info.
		public const string Company = "PrivoNix";
        public const string Document_Dir = "PrivoNix_DSP";
        #endregion
        #region					// DSP Unit Info.
        public const string Config_Name = "PrivoNix 4 in, 6 out";
        public const ushort HID_ProductID = 11;
        public const string default_file_name = "default.ps8";                                 
        public const string Project_Name = "PrivoNix_4In_6Out";
        public const int FileVersion = 12;
        /// <summary>
        /// The "\r" splits the note into two lines where it is displayed.
        /// </summary>
        public const string Comments = "The DAC for channels\r" + "5 & 6 are out of phase.";
        #endregion
        #region					// Vendor & Product ID.
        public const ushort ZentevoVendorID = 0x239F;
        public const ushort bootloaderProductID = 4;
        public const int HID_PRODUCT_STRING = 1;
		#endregion
    }
}
