/*
 * Builds one DevCheckBox per Dev_Menu value inside stkMenu and keeps each in _CheckBoxes so the
 * two buttons can check or uncheck them all at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Pulse.User_Controls;

namespace Pulse.Windows
{
    /// <summary>
    /// Interaction logic for WinDevMode.xaml
    /// </summary>
    public partial class WinDevMode : Window
    {
        private List<DevCheckBox> _CheckBoxes = new List<DevCheckBox>();

        public WinDevMode()
        {
            InitializeComponent();

            // Enum.GetValues returns the values sorted by numeric value, which sets the order of
            // the boxes.
            var Menus = Enum.GetValues(typeof(Dev_Menu));
            foreach (Dev_Menu item in Menus)
            {
                AddCheckBox(item, stkMenu);
            }
        }

        /// <summary>
        /// Each box is both shown in the panel and kept in the list; CheckAll and UncheckAll reach
        /// only boxes in the list.
        /// </summary>
        private void AddCheckBox(Enum e, System.Windows.Controls.StackPanel p)
        {
            DevCheckBox dcb = new DevCheckBox(e);
            p.Children.Add(dcb);
            _CheckBoxes.Add(dcb);
        }

        private void CheckAll()
        {
            foreach (var item in _CheckBoxes)
            {
                item.IsChecked = true;
            }
        }

        private void UncheckAll()
        {
            foreach (var item in _CheckBoxes)
            {
                item.IsChecked = false;
            }
        }

        private void btnCheckAll_Click(object sender, RoutedEventArgs e)
        {
            CheckAll();
        }

        private void btnUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            UncheckAll();
        }
    }
}
