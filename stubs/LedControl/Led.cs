// Stand-in for the LedControl library (not available here): a round lamp whose IsActive
// property lights it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LedControl
{
    public class Led : ContentControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(Led), new PropertyMetadata(false, (d, e) => ((Led)d).Light()));

        private readonly Ellipse lamp = new Ellipse { Width = 14, Height = 14, Stroke = Brushes.Gray };

        public Led()
        {
            Content = lamp;
            Light();
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private void Light()
        {
            lamp.Fill = IsActive ? Brushes.LimeGreen : Brushes.DarkGreen;
        }
    }
}
