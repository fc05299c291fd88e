/*
 * Polls the connected device over USB for a status report and publishes the decoded fields as
 * bindable properties. Update_Status checks Allow_Status, the online state and the connection
 * state, then sends a request frame: a start token, a command, and the complement of their sum. It
 * reads the reply and passes it to ReceiveStruct. ReceiveStruct unpacks the fixed-layout reply,
 * keeps a rolling temperature buffer and toggles Pulse_Connection as a heartbeat. It then raises
 * change notifications and pushes the password and profile changes into the view model's setup and
 * serialize objects.
 */
using System;
using System.Windows;
using System.Windows.Media;

using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.ViewModel;

namespace DSP8_50_MVVM.Model
{
    public class Status : NotifyObjectBase
	{

		#region byte arrays

		byte current_profile;
		byte mute;
		byte user_io;
		byte status_gen;
		float	_battery_voltage;
		/// <summary>
		/// Ring buffer of the latest 32 temperature readings. sTemperature reports their mean, and
		/// temperature_index is the slot the next reading goes into.
		/// </summary>
		float[]	_temperature = new float[32];
		int		temperature_index;
		Int32	_psc_version;
		Int32	_firmware_version;
		UInt16  _psc_password;

		#endregion

		private enum Clock_Rates : int
        {
			Sample_Rate_None	= 0,
			Sample_Rate_192K	= 1,
			Sample_Rate_96K		= 2,
			Sample_Rate_54K		= 3,
			Sample_Rate_48K		= 4,
			Sample_Rate_44_1K	= 5,
			Sample_Rate_32K		= 6,
			Sample_Rate_24K		= 7,
        }

		/// <summary>
		/// -1 never equals a byte value, so the first reply always runs the profile-switch block in
		/// ReceiveStruct.
		/// </summary>
		private int _last_profile = -1;

		MainViewModel vm;
		bool _degrees_c;
		bool _pulse_connection;
		byte _clock_ratio;
		byte _data_format;

		bool _allow_status;
		/// <summary>
		/// True until the first reply. ReceiveStruct then copies that first reading into every
		/// slot, so the mean does not start out pulled toward zero.
		/// </summary>
		bool start;
	    

		public Status(MainViewModel _vm)
        {
			vm = _vm;
			
			start = true;
        }

		public string Software_Version
        {
			get
			{
				Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
				
				return string.Format("Software: {0}.{1}.{2}",  v.Major, v.Minor, v.Build);
			}
        }

		public string Check_box_allow_content { get; set; }

		public bool Allow_Status
        {
			get
            {
				return _allow_status;
            }

			// Setting true also calls Utils.Init_Dirty, but only when the current device is PS8.
			// Either value updates the label text.
			set
            {
				_allow_status = value;

				if (value == true)
				{
					Check_box_allow_content = "Connected";
				}
				else
                {
					Check_box_allow_content = "Disconnected";
				}

				OnPropertyChanged("Check_box_allow_content");
				OnPropertyChanged("Allow_Status");

				if ((value == true) && (vm.current_device == MainViewModel.Connected_Device_Enum.PS8))
				{
					Utils.Init_Dirty();
				}
			}
        }

        internal void Update_Status()
        {
			if (!Allow_Status)
				return;

			if (!USB.OnLine)
			{
				return;
			}

			// No device is open, and neither the HID nor the bootloader product ID is present, so
			// this only refreshes the connection state.
			if ((USB.Connected == false) && (USB.Get_USB_Devices(LocalConstants.ZentevoVendorID, LocalConstants.HID_ProductID) == false) && (USB.Get_USB_Devices(LocalConstants.ZentevoVendorID, LocalConstants.bootloaderProductID) == false))
			{
				vm.Check_Connected();

				return;
			}

			vm.Check_Connected();

			// When the bootloader is present, no status request is sent. Only a status message is
			// shown.
			if (USB.Find_PID(LocalConstants.ZentevoVendorID, LocalConstants.bootloaderProductID) == true)
			{
				vm.Status_Message("Bootloader Connected", Brushes.Orange);

				return;
			}

			// The last connection was the bootloader but it is no longer found, so the connection
			// is rechecked and polling waits for a later call.
			if (vm.Last_Connection == MainViewModel.Connected_Device_Enum.BOOTLOADER)
			{
				vm.Check_Connected();

				return;
			}

			// The report is 65 bytes. Byte 0 stays zero, the request frame fills bytes 1 to 3, and
			// the rest stay zero.
			byte[] send = new byte[65];

			send[0] = 0;

			// Send the start token

			send[1] = 0xA5;

			// Send the command

			send[2] = Constants.CMD_STATUS_R;

			// Send the complement of the sum of the above two bytes

			send[3] = (byte) ~((byte) (send[1] + send[2]));

			// The checksum truncates the sum to 8 bits before complementing. For example, 0xA5 +
			// 0x10 = 0xB5, and its complement is 0x4A. A failed write refreshes the connection and
			// clears Pulse_Connection. A null read leaves every property unchanged.
			if (USB.Write(ref send) == true)
			{
				var result = USB.Read();

				if (result == null)
                {
					return;
                }

				ReceiveStruct(ref result);
			}
			else
			{
				vm.Check_Connected();

				Pulse_Connection = false;
			}
        }

        public bool Invert_Illumination { get; set; }

		/// <summary>
		/// These flags each test one bit of user_io from the last reply. They read false until a
		/// reply arrives.
		/// </summary>
		public bool Illumination_Led
		{
			get
			{
				if ((user_io & 0x02) > 0)
					return true;
				else
					return false;
			}
		}

		public bool TurnOn_In
		{
			get
			{
				if ((user_io & 0x04) > 0)
					return true;
				else
					return false;
			}
		}

		public bool TurnOn_Out
		{
			get
			{
				if ((user_io & 0x40) > 0)
					return true;
				else
					return false;
			}
		}

		public bool Profile_1
		{
			get
			{
				if ((user_io & 0x10) > 0)
					return true;
				else
					return false;
			}
		}

		public bool Profile_2
		{
			get
			{
				if ((user_io & 0x08) > 0)
					return true;
				else
					return false;
			}
		}

		public bool Flash
        {
			get
            {
				return false;
            }
        }

		public bool Pulse_Connection
        {
			get
            {
				return _pulse_connection;
            }

			set
            {
				_pulse_connection = value;

				OnPropertyChanged("Pulse_Connection");
            }
        }

		public string Battery_Voltage_String
		{
			get
			{
				return string.Format("{0:f2} V", _battery_voltage);
			}
		}

		public double Battery_Voltage
		{
			get
			{
				return _battery_voltage;
			}
		}

		/// <summary>
		/// The setter raises no notification, so sTemperature shows the new unit only after the
		/// next ReceiveStruct call.
		/// </summary>
		public bool Degrees_C
		{
			get
			{
				return _degrees_c;
			}

			set
			{
				_degrees_c = value;
			}
		}

		/// <summary>
		/// Averages all 32 slots. If every slot holds 25.0, the mean is 25.0, shown as "77.0 F"
		/// when Degrees_C is false (25 × 1.8 + 32).
		/// </summary>
		public string sTemperature
		{
			get
			{
				double temp = 0;

				for (int i = 0; i != _temperature.Length; i++)
				{
					temp += _temperature[i];
				}

				temp /= _temperature.Length;

				if (_degrees_c == false)
				{
					temp = temp * 1.8 + 32;
					return string.Format("{0:f1} F", temp);
				}
				else
				{
					return string.Format("{0:f1} C", temp);
				}
			}
		}

		public string PS8_Version
		{
			get
			{
				return string.Format("PS8: {0}", _firmware_version);
			}
		}

		public int Firmware_Version
        {
			get
            {
				return _firmware_version;
            }
        }

		public string PSC_Version
		{
			get
			{
				return string.Format("PSC: {0}", _psc_version);
			}
		}

		public bool Digital_Detect
		{
			get
			{
				if ((status_gen & 0x04) > 0)
					return true;
				else
					return false;
			}
		}

		public string Sample_Size
        {
			get
            {
				// Only bits 4 and 5 count. For example, 0x25 & 0x30 = 0x20, which gives "16 bit".
				switch (_data_format & 0x30)
                {
					case 0x00:		return "24 bit";
					case 0x10:		return "20 bit";
					case 0x20:		return "16 bit";
					case 0x30:		return "NRZ";
					default:		return "";
                }
            }
        }

		public string Clock_Ratio_String
        {
			get
            {
				// Any value above 7 falls to default and shows empty, the same as 0.
				switch ((Clock_Rates)_clock_ratio)
                {
					case Clock_Rates.Sample_Rate_None:			return "";
					case Clock_Rates.Sample_Rate_192K:			return "192K";
					case Clock_Rates.Sample_Rate_96K:			return "96K";
					case Clock_Rates.Sample_Rate_54K:			return "54K";
					case Clock_Rates.Sample_Rate_48K:			return "48K";
					case Clock_Rates.Sample_Rate_44_1K:			return "44.1K";
					case Clock_Rates.Sample_Rate_32K:			return "32K";
					case Clock_Rates.Sample_Rate_24K:			return "24K";
					default:									return "";
                }

            }
        }

		public Visibility Clock_Ratio_Visible
        {
			get
            {
				if (_clock_ratio == 0)
                {
					// Hidden keeps the element's layout space, unlike Collapsed.
					return Visibility.Hidden;
                }
				else
                {
					return Visibility.Visible;
                }
            }
        }

		public byte Clock_Ratio
        {
			get
            {
				return _clock_ratio;
            }

			// Notifies the derived string and visibility properties, since those are what the view
			// reads.
			set
            {
				_clock_ratio = value;

				OnPropertyChanged("Clock_Ratio_String");
				OnPropertyChanged("Clock_Ratio_Visible");
            }
        }

		/// <summary>
		/// The reply layout starts at index 3: four single bytes, then four 4-byte fields, then two
		/// single bytes, then a 2-byte field ending at index 26. Multi-byte fields are reversed in
		/// place, which alters the caller's array, before BitConverter reads them. On a
		/// little-endian host this turns big-endian wire order into host order.
		/// </summary>
		public void ReceiveStruct(ref byte[] bReceive)
		{
			if (bReceive is null)
			{
				return;
			}

			int count = 3;

			current_profile	= bReceive[count++];
			mute			= bReceive[count++];
			user_io			= bReceive[count++];
			status_gen		= bReceive[count++];

			Array.Reverse(bReceive, count, 4);
			_battery_voltage = BitConverter.ToSingle(bReceive, count);
			count += 4;
			
			Array.Reverse(bReceive, count, 4);
			// The reading is stored at the current slot before the index advances.
			_temperature[temperature_index] = BitConverter.ToSingle(bReceive, count);

			if (start)
			{
				for (int i = 1; i != _temperature.Length; i++)
				{
					_temperature[i] = _temperature[0];
				}
				start = false;
			}
			// The index wraps from 31 back to 0.
			temperature_index = (temperature_index == _temperature.Length - 1) ? 0 : temperature_index+1;
			count += 4;

			Array.Reverse(bReceive, count, 4);
			_psc_version = BitConverter.ToInt32(bReceive, count);
			count += 4;
			

			Array.Reverse(bReceive, count, 4);
			_firmware_version = BitConverter.ToInt32(bReceive, count);
			count += 4;

			Clock_Ratio = bReceive[count];
			count++;

			_data_format = bReceive[count];
			count++;

			Array.Reverse(bReceive, count, 2);
			_psc_password = BitConverter.ToUInt16(bReceive, count);

			// Copies the password into setup, whose notification is raised further down.
			vm.setup.Current_PSC_Password = _psc_password;

			// Flips on every decoded reply, so a view can show that replies are arriving.
			Pulse_Connection = !Pulse_Connection;

			OnPropertyChanged("PSC_Dirty");
			OnPropertyChanged("PS8_Version");
			OnPropertyChanged("PSC_Version");
			OnPropertyChanged("sTemperature");
			OnPropertyChanged("Battery_Voltage");
			OnPropertyChanged("Battery_Voltage_String");
			OnPropertyChanged("Profile_1");
			OnPropertyChanged("Profile_2");
			OnPropertyChanged("Illumination_Led");
			OnPropertyChanged("TurnOn_In");
			OnPropertyChanged("TurnOn_Out");
			OnPropertyChanged("Digital_Detect");
			OnPropertyChanged("Sample_Size");

			vm.setup.OnPropertyChanged("Current_PSC_Password");

			// Runs only when the profile byte changes. Values other than 0 to 2 skip the switch,
			// but still reset dirty state, refresh serialize and are recorded.
			if (_last_profile != current_profile)
            {
				switch (current_profile)
                {
					case 0:
						vm.serialize.select_profile_1 = true;
						vm.serialize.select_profile_2 = false;
						vm.serialize.select_profile_3 = false;
						vm.serialize._profile_num = Serialize.Profile_Enum.PROFILE_1;

						break;

					case 1:
						vm.serialize.select_profile_1 = false;
						vm.serialize.select_profile_2 = true;
						vm.serialize.select_profile_3 = false;
						vm.serialize._profile_num = Serialize.Profile_Enum.PROFILE_2;

						break;

					case 2:
						vm.serialize.select_profile_1 = false;
						vm.serialize.select_profile_2 = false;
						vm.serialize.select_profile_3 = true;
						vm.serialize._profile_num = Serialize.Profile_Enum.PROFILE_3;

						break;
                }

				Utils.Init_Dirty();

				vm.serialize.Update_all_properties();

				_last_profile = current_profile;
			}
		}
	}
}
