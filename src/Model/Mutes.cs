/*
 * Keeps the mute state of eight outputs as one bit mask and sends it to the device whenever a
 * channel changes. Each Mute_CH property reads or flips its bit in _mute, raises its change event
 * and calls setMute, which marks the settings as changed and sends the whole mask through mute.
 * Update resends the stored mask and refreshes the view, and TemporaryMute silences all outputs
 * without changing the stored mask.
 */
using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.ViewModel;
using System;

namespace DSP8_50_MVVM.Model
{
    [Serializable()]
    public class Mutes : NotifyObjectBase
    {


        /// <summary>
        /// Bit n holds output n+1, so 0x01 is CH1 and 0x80 is CH8; a set bit means muted.
        /// </summary>
        internal byte _mute;
        /// <summary>
        /// NonSerialized means this field is not saved with the rest of the object, so it is null
        /// after deserialization until set again.
        /// </summary>
        [NonSerialized()]
        internal MainViewModel vm;

        public Mutes(MainViewModel _vm)
        {

            _mute = 0;
            vm = _vm;


        }
        /// <summary>
        /// Sets the channels one at a time, so the device receives eight separate mute commands,
        /// each carrying the mask as it stands after that channel. Muting all from 0 sends 0x01,
        /// 0x03, and so on up to 0xFF.
        /// </summary>
        public void Execute_Mute_All_Command(bool mute)
        {

            if (mute == true)
            {
                this.Mute_CH1 = true;
                this.Mute_CH2 = true;
                this.Mute_CH3 = true;
                this.Mute_CH4 = true;
                this.Mute_CH5 = true;
                this.Mute_CH6 = true;
                this.Mute_CH7 = true;
                this.Mute_CH8 = true;
            }
            else
            {
                this.Mute_CH1 = false;
                this.Mute_CH2 = false;
                this.Mute_CH3 = false;
                this.Mute_CH4 = false;
                this.Mute_CH5 = false;
                this.Mute_CH6 = false;
                this.Mute_CH7 = false;
                this.Mute_CH8 = false;
            }
        }
        /// <summary>
        /// Setters OR in the channel bit to mute and AND with its complement to unmute; 0xFE clears
        /// only bit 0. The send happens even when the bit was already in that state.
        /// </summary>
        public bool Mute_CH1
        {
            get
            {

                if ((_mute & 0x01) == 0x01)
                    return true;
                return false;
            }
            set
            {
                if (value == true)
                    _mute |= 0x01;
                else
                    _mute &= 0xFE;

                OnPropertyChanged("Mute_CH1");
                this.setMute();
            }
        }
        public bool Mute_CH2
        {
            get
            {

                if ((_mute & 0x02) == 0x02)
                    return true;
                return false;
            }
            set
            {
                if (value == true)
                    _mute |= 0x02;
                else
                    _mute &= 0xFD;

                OnPropertyChanged("Mute_CH2");
                this.setMute();
            }
        }
        public bool Mute_CH3
        {
            get
            {

                if ((_mute & 0x04) == 0x04)
                    return true;
                return false;
            }
            set
            {
                if (value == true)
                    _mute |= 0x04;
                else
                    _mute &= 0xFB;

                OnPropertyChanged("Mute_CH3");
                this.setMute();
            }
        }
        public bool Mute_CH4
        {
            get
            {

                if ((_mute & 0x08) == 0x08)
                    return true;
                return false;
            }
            set
            {
                if (value == true)
                    _mute |= 0x08;
                else
                    _mute &= 0xF7;

                OnPropertyChanged("Mute_CH4");
                this.setMute();
            }
        }
        public bool Mute_CH5
        {
            get
            {

                if ((_mute & 0x10) == 0x10)
                    return true;
                return false;
            }
            set
            {
                if (value == true)
                    _mute |= 0x10;
                else
                    _mute &= 0xEF;

                OnPropertyChanged("Mute_CH5");
                this.setMute();
            }
        }
        public bool Mute_CH6
        {
            get
            {

                if ((_mute & 0x20) == 0x20)
                    return true;
                return false;
            }
            set
            {
                if (value == true)
                    _mute |= 0x20;
                else
                    _mute &= 0xDF;

                OnPropertyChanged("Mute_CH6");

                this.setMute();
            }
        }
        public bool Mute_CH7
        {
            get
            {

                if ((_mute & 0x40) == 0x40)
                    return true;
                return false;
            }
            set
            {
                if (value == true)
                    _mute |= 0x40;
                else
                    _mute &= 0xBF;

                OnPropertyChanged("Mute_CH7");
                this.setMute();
            }
        }
        public bool Mute_CH8
        {
            get
            {

                if ((_mute & 0x80) == 0x80)
                    return true;
                return false;
            }
            set
            {
                if (value == true)
                    _mute |= 0x80;
                else
                    _mute &= 0x7F;

                OnPropertyChanged("Mute_CH8");
                this.setMute();
            }
        }



        /// <summary>
        /// When update_remote is true, sends the stored mask as a permanent, codec-bound,
        /// non-override mute, then refreshes CH1..CH8. Unlike setMute it does not mark the settings
        /// dirty, and it returns true whatever the device answers.
        /// </summary>
        public bool Update(bool update_remote = true)
        {
            if (update_remote == true)
                mute(_mute, true, true,false);

            for (int i = 1; i != 9; ++i)
                OnPropertyChanged("Mute_CH" + i);


            return true;
        }

        /// <summary>
        /// Report layout: the mask in byte 3, zero in byte 4, the three flags as 0xFF or 0 in bytes
        /// 5 to 7, and the checksum in byte 8. A failed write is reported as Timed_out; otherwise
        /// the device's acknowledgement is returned unchanged.
        /// </summary>
        internal USB.Errors mute(byte channels, bool permanent, bool send_to_codec, bool over_ride)
        {
            Utils.Timed_Message("Entering mute()",true);
            byte[] send_val = new byte[65];

            send_val[0] = 0;
            send_val[1] = 0xA5;
            send_val[2] = Constants.CMD_MUTE_ALL;
            send_val[3] = channels;
            send_val[4] = 0;

            send_val[5] = permanent == true ? (byte)0xff : (byte)0;
            send_val[6] = send_to_codec == true ? (byte)0xff : (byte)0;
            send_val[7] = over_ride == true ? (byte)0xff : (byte)0;
            send_val[8] = Utils.CalcChecksum(send_val, 8);


            if (USB.Write(ref send_val) == false)
            {
                Utils.Timed_Message("mute() failed", false);
                return USB.Errors.Timed_out;
            }


            var error = USB.GetAck();

            Utils.Timed_Message("exiting mute()", false);
            return error;
        }


        internal USB.Errors setMute(bool permanent, bool send_to_codec, bool over_ride)
        {
            return mute(_mute, permanent, send_to_codec, over_ride);
        }
        /// <summary>
        /// Mutes all eight outputs with permanent false and override true while _mute stays as it
        /// was, so the next send of _mute carries the stored state again.
        /// </summary>
        internal void TemporaryMute()
        {
            mute(0xFF, false, true, true);
        }
        /// <summary>
        /// Marks the settings as changed, then sends the stored mask as a permanent, codec-bound
        /// mute. Every Mute_CH setter calls this.
        /// </summary>
        internal USB.Errors setMute()
        {
            Utils.bDirty = true;
            return mute(_mute, true, true, false);
        }
    }
}
