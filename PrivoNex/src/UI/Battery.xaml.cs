using System;
using System.Windows;
using System.Windows.Controls;

namespace PrivoNex.UI
{
    /// <summary>
    /// A small battery glyph: the fill and "NN%" show Percent, and a bolt shows while Charging.
    /// </summary>
    public partial class Battery : UserControl
    {
        private const double FILL_WIDTH = 34;

        public static readonly DependencyProperty PercentProperty =
            DependencyProperty.Register("Percent", typeof(double), typeof(Battery),
            new FrameworkPropertyMetadata(0.0, OnPercentPropertyChanged));

        public static readonly DependencyProperty ChargingProperty =
            DependencyProperty.Register("Charging", typeof(bool), typeof(Battery),
            new FrameworkPropertyMetadata(false));

        public Battery()
        {
            InitializeComponent();
        }

        public double Percent
        {
            get { return (double)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }

        public bool Charging
        {
            get { return (bool)GetValue(ChargingProperty); }
            set { SetValue(ChargingProperty, value); }
        }

        private static void OnPercentPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The fill grows from the left, from empty at 0% to full at 100%.
            Battery battery = (Battery)sender;
            battery.rectFill.Width = FILL_WIDTH * Math.Max(0, Math.Min(100, battery.Percent)) / 100;
        }
    }
}
