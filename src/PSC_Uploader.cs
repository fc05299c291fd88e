/*
 * Window whose grid is bound to the Firmware passed to the constructor, so the grid's bindings
 * resolve against that shared object.
 */
using System.Windows;
using System.Windows.Controls;

namespace DSP8_50_MVVM
{
    /// <summary>
    /// Interaction logic for PSC_Uploader.xaml
    /// </summary>
    public partial class PSC_Uploader : Window
    {
        Firmware firmware;
        public PSC_Uploader(Firmware _firmware)
        {
            InitializeComponent();
            firmware = _firmware;
            grid_PSC.DataContext = firmware;
        }
    }
}
