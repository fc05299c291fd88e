/*
 * Holds the USB vendor and product IDs that devices are matched against, plus a document folder
 * name.
 */
using System;

namespace DSP8_50_MVVM
{
    class LocalConstants
    {
        internal const UInt16 HID_Unconfigured_ProductID = 0x01;
        internal const UInt16 ZentevoVendorID = 0x239F;
        internal const UInt16 bootloaderProductID = 0x04;
        internal const UInt16 HID_ProductID = 0x0C;

        internal const string Document_Dir = "PS8";
    }
}
