/*
 * Opens a terminal window bound to the connection of the dome at index 0 in DomeManager, which the
 * code casts to Dome.
 */
using System.Windows;
using System.Windows.Controls;

using Pulsar;

namespace Pulse.Windows
{
    /// <summary>
    /// Interaction logic for DomeTerminal.xaml
    /// </summary>
    public partial class DomeTerminal : Window
    {

        private Dome _Dome;

        public DomeTerminal()
        {
            InitializeComponent();
            _Dome = (Dome)DomeManager.Get(0);
            this.terminal.SetConnection(_Dome.GetConnection());
        }


    }

}
