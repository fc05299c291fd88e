/*
 * Manages one shared HID connection through HidSharp. Init_Usb or Get_USB_Devices picks a device
 * by vendor and product ID, opens a stream and stores both in static fields. Connected is true
 * only while both fields are set. Write, Read, GetAck and SendAck then exchange 65-byte reports on
 * that stream, with byte 0 as the report ID, and Write_Get_Ack pairs a write with an
 * acknowledgement read. Because this state is static, every caller shares the same device.
 */
using System;
using System.Linq;

using HidSharp;

namespace DSP8_50_MVVM
{
    static class USB
    {
        static private HidDeviceLoader loader = new HidDeviceLoader();

        internal static HidStream usb_stream;
        internal static HidDevice usb_device;

        static bool _online = false;

        internal static bool Connected
        {
            get
            {
                if (usb_device == null)
                    return false;
                if (usb_stream == null)
                    return false;
                return true;
            }
        }

        internal static bool Enabled { get; set; } = false;
        internal static bool OnLine { get => _online; set => _online = value; }
        
        internal static bool Init_Usb(UInt16 vendorID, UInt16 productID)
        {
            // Only the interface with a 65-byte input report is taken: one report ID byte plus a
            // 64-byte payload. Any earlier stream is closed first.
            Close();
            usb_device = loader.GetDevices(vendorID, productID).FirstOrDefault(d => d.MaxInputReportLength == 65);
            // When Enabled is false, Write and GetAck report success without touching the stream.
            Enabled = true;

            // A failed open leaves usb_device set but the stream null, so Connected stays false.
            if ((usb_device != null) && !usb_device.TryOpen(out usb_stream))
                usb_stream = null;

            return Connected;
        }

        internal static Boolean Get_USB_Devices(UInt16 VendorID, UInt16 ProductID)
        {
            Close();

            // Unlike Init_Usb, this takes the first ID match whatever its report length, limits
            // reads to 5000 ms and raises OnLine, but leaves Enabled as it was.
            foreach (HidDevice device in loader.GetDevices().ToArray())
            {
                if (device.ProductID == ProductID && device.VendorID == VendorID)
                {
                    USB.usb_device = device;
                    if (!device.TryOpen(out USB.usb_stream))
                        USB.usb_stream = null;
                    if (USB.usb_stream != null)
                        USB.usb_stream.ReadTimeout = 5000;
                    OnLine = true;
                    return Connected;
                }
            }
            return Connected;
        }
        internal static void Flush()
        {
            if (USB.usb_stream == null)
                return;

            USB.usb_stream.Flush();
        }

        /// <summary>
        /// Checks whether any attached device has these IDs, without opening it or changing the
        /// stored connection.
        /// </summary>
        internal static Boolean Find_PID(int VendorID, int ProductID)
        {
            foreach (HidDevice device in loader.GetDevices().ToArray())
                if (device.ProductID == ProductID && device.VendorID == VendorID)
                    return true;

            return false;
        }
        internal static void Close()
        {
            if (USB.usb_stream != null)
            {
                USB.usb_stream.Close();
                // Clearing usb_device is what makes Connected return false after a close.
                USB.usb_device = null;
            }
        }

        internal static bool Write(ref byte[] array)
        {
            if (!Connected)
                return false;
            if (!Enabled)
                return true;

            try
            {
                usb_stream.Write(array);
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged and returned as false instead of being thrown to the caller.
                Helper.Utils.log_file_stream.WriteLine("Write()" + ex.Message);
                return false;
            }
        }

        internal static Byte[] Read()
        {
            if (!Connected)
                return null;

            try
            {
                // Null is returned both when there is no connection and when the read throws.
                return usb_stream.Read();
            }
            catch
            {
                return null;
            }
        }
        internal static Boolean Write_Get_Ack(ref byte[] commandArray)
        {
            // True only when the write succeeds and the next report is an acknowledgement;
            // Timed_out and every other error collapse to false.
            if (USB.Write(ref commandArray))
            {
                if (USB.GetAck() == Errors.OK)
                    return true;

                else
                    return false;
            }
            return false;
        }

        internal enum Errors
        {
            OK,
            Timed_out,
            Not_connected,
            Unexpected,
            unknown_error,
            checksum_error,
        }

        internal static Errors GetAck()
        {
            if (!Connected)
                return Errors.Not_connected;

            if (!Enabled)
                return Errors.OK;

            try
            {
                byte[] array = usb_stream.Read();
                if (array == null)
                        Helper.Utils.log_file_stream.WriteLine("GetAck()=null");

                byte ng1 = array[3];
                byte ng2 = array[4];

#pragma warning disable CS8602 // Dereference of a possibly null reference.
                // An ACK is recognised by the command code at index 1, right after the report ID;
                // any other report yields Unexpected.
                if (array[1] == Helper.Constants.CMD_ACK)
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                    return Errors.OK;
                else
                    return Errors.Unexpected;
            }
            catch (Exception Ex)
            {
                Helper.Utils.log_file_stream.WriteLine("GetAck() " + Ex.Message);

                // A timeout is told apart from other failures only by matching the exception's
                // message text.
                if (Ex.Message == "Operation timed out.")
                    return Errors.Timed_out;

                return Errors.unknown_error;
            }
        }
        internal static Boolean SendAck()
        {
            if (!Connected)
                return false;

            try
            {
                // Index 0 holds report ID 0, index 1 holds 0xA5 and index 2 holds the ACK code,
                // and the remaining bytes stay zero.
                Byte[] array = new Byte[65];

                array[0] = 0;
                array[1] = 0xA5;
                array[2] = Helper.Constants.CMD_ACK;

                usb_stream.Write(array);
                return true;
            }
            catch
            {
                return false;
            }

        }
    }
}
