/*
 * Holds four battery readings (percent, voltage, current and temperature) as double dependency
 * properties on a user control, so they can be set from code or through data binding. Each
 * property is registered once, statically, with a default of 0, and its plain property wrapper
 * only reads or writes the stored dependency value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pulse.User_Controls
{
    /// <summary>
    /// Interaction logic for BatteryInfo.xaml
    /// </summary>
    public partial class BatteryInfo : UserControl
    {
    public BatteryInfo()
    {
        // Builds the control's markup-defined content, so named elements exist only after this
        // call.
        this.InitializeComponent();
    }

    /// <summary>
    /// The default is cast to double because the default value must match the registered type; a
    /// plain int 0 would make registration fail.
    /// </summary>
    public static readonly DependencyProperty PercentProperty =
        DependencyProperty.Register("Percent", typeof(double), typeof(BatteryInfo), new FrameworkPropertyMetadata((double)0));

    public static readonly DependencyProperty VoltageProperty =
        DependencyProperty.Register("Voltage", typeof(double), typeof(BatteryInfo), new FrameworkPropertyMetadata((double)0));

    public static readonly DependencyProperty CurrentProperty =
        DependencyProperty.Register("Current", typeof(double), typeof(BatteryInfo), new FrameworkPropertyMetadata((double)0));

    public static readonly DependencyProperty TemperatureProperty =
        DependencyProperty.Register("Temperature", typeof(double), typeof(BatteryInfo), new FrameworkPropertyMetadata((double)0));

    /// <summary>
    /// Bindings and styles set the value through SetValue directly, so logic placed in these
    /// accessors would be skipped for them.
    /// </summary>
    public double Percent
    {
      get
      {
        return (double) this.GetValue(PercentProperty);
      }

      set
      {
        this.SetValue(PercentProperty, value);
      }
    }

    public double Voltage
    {
      get
      {
        return (double) this.GetValue(VoltageProperty);
      }

      set
      {
        this.SetValue(VoltageProperty, value);
      }
    }

    public double Current
    {
      get
      {
        return (double) this.GetValue(CurrentProperty);
      }

      set
      {
        this.SetValue(CurrentProperty, value);
      }
    }

    public double Temperature
    {
      get
      {
        return (double) this.GetValue(TemperatureProperty);
      }

      set
      {
        this.SetValue(TemperatureProperty, value);
      }
    }
  }
}
