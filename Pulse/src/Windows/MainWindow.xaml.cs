/*
 * Fills the main window with one DomeUI per dome that DomeManager holds when the window is built,
 * and shows the developer menu items that match the Dev_Menu flags in DeveloperMode. Entering a
 * code that matches an item's dev code sets that flag. DeveloperMode then raises
 * DeveloperModeChanged, and the handler posts RefreshMenu to the window's dispatcher to recompute
 * which items show.
 */
using System;
using System.Windows;
using PrivoNex;
using Pulsar;
using Pulse.User_Controls;

namespace Pulse.Windows
{
    /// <summary>
    /// One dome control per dome in DomeManager, and the developer menu.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            for (int i = 0; i < DomeManager.Count; i++)
            {
                // Domes are read only here. A dome that DomeManager gains later gets no control in
                // this window.
                stkDomes.Children.Add(new DomeUI { Dome = DomeManager.Get(i) });
            }

            DeveloperMode.DeveloperModeChanged += DeveloperModeChanged;
            RefreshMenu();
        }

        private void DeveloperModeChanged(object sender, EventArgs e)
        {
            // DeveloperMode.Set can be called from any thread, so the refresh is posted to this
            // window's dispatcher instead of touching the menu items directly.
            Dispatcher.BeginInvoke(new Action(RefreshMenu));
        }

        /// <summary>
        /// Developer options are offered once any item is unlocked; the dome windows also need a
        /// dome.
        /// </summary>
        private void RefreshMenu()
        {
            bool anyUnlocked = false;
            // Suppose only Terminal is unlocked. Then anyUnlocked becomes true and Dev options
            // shows, Terminal shows only if at least one dome exists, and TestWindow stays
            // collapsed.
            foreach (Dev_Menu item in Enum.GetValues(typeof(Dev_Menu)))
                anyUnlocked |= DeveloperMode.GetBool(item);
            bool domePresent = DomeManager.Count > 0;

            mnuDevOptions.Visibility = anyUnlocked ? Visibility.Visible : Visibility.Collapsed;
            mnuTerminal.Visibility = DeveloperMode.GetBool(Dev_Menu.Terminal) && domePresent ? Visibility.Visible : Visibility.Collapsed;
            mnuTestWindow.Visibility = DeveloperMode.GetBool(Dev_Menu.TestWindow) && domePresent ? Visibility.Visible : Visibility.Collapsed;
        }

        private void mnuEnterCode_Click(object sender, RoutedEventArgs e)
        {
            Tuple<uint, bool?> code = DevCodeInput.Dialog();
            // Item2 is a nullable bool from the dialog. Only true goes on; false or null leaves
            // every flag alone.
            if (code.Item2 != true)
                return;

            foreach (Dev_Menu item in Enum.GetValues(typeof(Dev_Menu)))
            {
                // The first item whose dev code equals the entered number is unlocked, and Set
                // saves it. The menu refreshes through DeveloperModeChanged, so no direct
                // RefreshMenu call is needed here.
                if (item.ToDevCode() == code.Item1)
                {
                    DeveloperMode.Set(item, true);
                    return;
                }
            }
            MessageBox.Show(this, "That code is not valid.", "Developer", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void mnuDevOptions_Click(object sender, RoutedEventArgs e)
        {
            new WinDevMode { Owner = this }.Show();
        }

        private void mnuTerminal_Click(object sender, RoutedEventArgs e)
        {
            new DomeTerminal { Owner = this }.Show();
        }

        private void mnuTestWindow_Click(object sender, RoutedEventArgs e)
        {
            // RefreshMenu shows this item only while DomeManager.Count is above 0, so index 0
            // exists when it is clicked.
            new UnitTest((Dome)DomeManager.Get(0)) { Owner = this }.Show();
        }
    }
}
