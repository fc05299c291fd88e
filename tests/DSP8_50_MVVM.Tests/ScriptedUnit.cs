using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using HidSharp;
using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.Model;
using DSP8_50_MVVM.ViewModel;

namespace DSP8_50_MVVM.Tests
{
    /// <summary>
    /// Stands where the DSP unit's HID device would be: it records every report written and
    /// answers each read from a queue; an empty queue times out like the real stream.
    /// </summary>
    internal class ScriptedUnit : HidDevice
    {
        public readonly List<byte[]> Written = new List<byte[]>();
        public readonly Queue<byte[]> Replies = new Queue<byte[]>();

        public static ScriptedUnit Install()
        {
            var unit = new ScriptedUnit();
            USB.usb_device = unit;
            USB.usb_stream = new Stream(unit);
            USB.Enabled = true;
            USB.OnLine = true;
            Utils.log_file_stream = new StreamWriter(new MemoryStream());
            return unit;
        }

        /// <summary>
        /// A view model with only the models the code under test reads; no window is made.
        /// </summary>
        public static MainViewModel Bare_View_Model()
        {
            var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
            vm.delay_eight = new Delay_Eight();
            vm.mutes = new Mutes(vm);
            vm.setup = new Setup();
            vm.serialize = new Serialize(vm);
            vm.peq = new PEQ(vm);
            vm.peq_f_q_g_collection = new System.Collections.ObjectModel.ObservableCollection<PEQ_F_Q_G>();
            for (int band = 0; band != 31; band++)
                vm.peq_f_q_g_collection.Add(new PEQ_F_Q_G(Constants.ThirdOctaveFreq[band], 0, Constants.default_q, band));
            ComputeResponse.Init(ref vm.peq_f_q_g_collection);
            Utils.vm = vm;
            return vm;
        }

        /// <summary>
        /// A report as the unit sends it: [0, b1, b2, ...] padded to 65 bytes.
        /// </summary>
        public void Reply(params byte[] bytes)
        {
            var report = new byte[65];
            Array.Copy(bytes, 0, report, 1, bytes.Length);
            Replies.Enqueue(report);
        }

        public void Ack() { Reply(0xCC); }

        public byte[] Last { get { return Written[Written.Count - 1]; } }

        public override int ProductID { get { return LocalConstants.HID_ProductID; } }
        public override int VendorID { get { return LocalConstants.ZentevoVendorID; } }
        public override int ReleaseNumberBcd { get { return 0; } }
        public override string DevicePath { get { return "scripted"; } }
        public override int GetMaxInputReportLength() { return 65; }
        public override int GetMaxOutputReportLength() { return 65; }
        public override int GetMaxFeatureReportLength() { return 0; }
        public override string GetFileSystemName() { return "scripted"; }
        public override string GetFriendlyName() { return "scripted"; }
        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig) { return new Stream(this); }

        private class Stream : HidStream
        {
            private readonly ScriptedUnit unit;

            public Stream(ScriptedUnit _unit) : base(_unit) { unit = _unit; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (unit.Replies.Count == 0)
                    throw new TimeoutException("Operation timed out.");
                byte[] report = unit.Replies.Dequeue();
                Array.Copy(report, 0, buffer, offset, Math.Min(count, report.Length));
                return Math.Min(count, report.Length);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                var report = new byte[count];
                Array.Copy(buffer, offset, report, 0, count);
                unit.Written.Add(report);
            }

            public override void GetFeature(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override void SetFeature(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override int ReadTimeout { get; set; }
            public override int WriteTimeout { get; set; }
        }
    }
}
