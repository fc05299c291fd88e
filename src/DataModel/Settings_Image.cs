using System;
using System.IO;
using System.Runtime.Serialization;
using DSP8_50_MVVM.Helper;
using DSP8_50_MVVM.Model;

namespace DSP8_50_MVVM.DataModel
{
    /// <summary>
    /// The settings file (.ps8): the delay, mute and EQ band models written as XML and zipped
    /// into the entry Image.xml.
    /// </summary>
    [Serializable]
    public class Settings_Image
    {
        public Delay_Eight delay_eight;
        public Mutes mutes;
        public PEQ_F_Q_G[] bands;

        private static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Settings_Image));

        public byte[] Save()
        {
            MemoryStream xml = new MemoryStream();
            serializer.WriteObject(xml, this);
            return Utils.Zip(xml).ToArray();
        }

        public static Settings_Image Open(byte[] file)
        {
            MemoryStream xml = Utils.UnZip(ref file);
            xml.Position = 0;
            return (Settings_Image)serializer.ReadObject(xml);
        }
    }
}
