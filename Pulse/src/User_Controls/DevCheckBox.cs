/*
 * Shows one checkbox tied to a developer-mode flag identified by an enum value, labelled with that
 * value's description and dev code. Refresh loads the stored flag into the box, and ticking or
 * unticking it writes the new state back through DeveloperMode.Set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PrivoNex;

namespace Pulse.User_Controls
{
    /// <summary>
    /// Interaction logic for DevCheckBox.xaml
    /// </summary>
    public partial class DevCheckBox : UserControl
    {
      public DevCheckBox()
      {
         InitializeComponent();
      }
      System.Enum _Value;
      public DevCheckBox(System.Enum value)
      {
         InitializeComponent();

         _Value = value;
         checkbox.Content = $"{value.ToDescription()} ({value.ToDevCode()})";
         Refresh();
      }
      public void Refresh()
      {
         // BeginInvoke queues the update on the UI thread and returns at once, so the box shows
         // the stored state only after the dispatcher runs it.
         this.Dispatcher.BeginInvoke(new Action(() =>
         {
            checkbox.IsChecked = DeveloperMode.GetBool(_Value);
         }));
      }
      public bool IsChecked
      {
         // A null (indeterminate) box state reads as false.
         get { return checkbox.IsChecked == true; }
         set { checkbox.IsChecked = value; }
      }
      private void checkbox_Checked(object sender, RoutedEventArgs e)
      {
         DeveloperMode.Set(_Value, true);
      }

      private void checkbox_Unchecked(object sender, RoutedEventArgs e)
      {
         DeveloperMode.Set(_Value, false);
      }
   }
}
