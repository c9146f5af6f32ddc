/*
 * A WPF user control that lists serial port names in a combo box and builds a port object from the
 * chosen name. The list is rebuilt from SerialPort.GetPortNames when the control is constructed,
 * when its drop-down opens and when IgnoreCOM1 changes. GetPort and GetUpdatePort then open
 * nothing themselves; they return an unopened, pre-configured port for the selected text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using PrivoNex.Update;

namespace PrivoNex.UI {
    public partial class SerialPortCombo : UserControl {
        // ── Ctor ──
        public SerialPortCombo() {
            InitializeComponent();
            this.RefreshPorts();
            if (this.cboPorts.Items.Count > 0)
                this.cboPorts.SelectedIndex = 0;
        }

        // ── Dependency Properties ──
        public static readonly DependencyProperty IgnoreCOM1Property =
            DependencyProperty.Register("IgnoreCOM1", typeof(bool), typeof(SerialPortCombo),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnIgnoreCOM1PropertyChanged)));

        public bool IgnoreCOM1 {
            get => (bool)GetValue(IgnoreCOM1Property);
            set => SetValue(IgnoreCOM1Property, value);
        }

        // ── Public methods ──

        /// <summary>When at most one port is listed, refreshes ports and returns true if the selected port changed.</summary>
        public bool SingleNewPort() {
            // Only runs with zero or one listed port; for example, an empty list with text "" that
            // refreshes to show COM5 selects it, and the text change makes this return true.
            if (this.cboPorts.Items.Count > 1) return false;

            string originalText = this.cboPorts.Text;
            this.RefreshPorts();
            if (this.cboPorts.Items.Count == 0) return false;
            return !originalText.Equals(this.cboPorts.Text);
        }

        public void RefreshPorts() {
            // Clearing first means the list mirrors the current scan, so unplugged ports
            // disappear.
            this.cboPorts.Items.Clear();
            string[] portNames = SerialPort.GetPortNames();
            foreach (string port in portNames) {
                // The comparison is exact and case-sensitive, so only the name "COM1" is skipped.
                if (this.IgnoreCOM1 && port.Equals("COM1"))
                    continue;
                this.cboPorts.Items.Add(port);
            }
            if (this.cboPorts.SelectedIndex == -1 && this.cboPorts.Items.Count > 0)
                this.cboPorts.SelectedIndex = 0;
        }

        /// <summary>Returns a standard SerialPort, or null if no port selected.</summary>
        public SerialPort GetPort() {
            if (string.IsNullOrWhiteSpace(this.cboPorts.Text))
                return null;
            var sp = new SerialPort(this.cboPorts.Text);
            sp.Parity = System.IO.Ports.Parity.None;
            sp.StopBits = System.IO.Ports.StopBits.One;
            // WriteLine and ReadLine use a lone carriage return as the line end, and reads or
            // writes give up after 1000 ms; baud rate and data bits keep the SerialPort defaults.
            sp.NewLine = "\r";
            sp.ReadTimeout = 1000;
            sp.WriteTimeout = 1000;
            return sp;
        }

        /// <summary>Returns an UpdateSerialPort, or null if no port selected.</summary>
        public UpdateSerialPort GetUpdatePort() {
            if (string.IsNullOrWhiteSpace(this.cboPorts.Text))
                return null;
            // Gets the same settings as GetPort so both port kinds behave alike.
            var sp = new UpdateSerialPort(this.cboPorts.Text);
            sp.Parity = System.IO.Ports.Parity.None;
            sp.StopBits = System.IO.Ports.StopBits.One;
            sp.NewLine = "\r";
            sp.ReadTimeout = 1000;
            sp.WriteTimeout = 1000;
            return sp;
        }

        // ── Event handlers ──
        private static void OnIgnoreCOM1PropertyChanged(DependencyObject sender,
                                                        DependencyPropertyChangedEventArgs e) {
            var control = sender as SerialPortCombo;
            // Rebuilds the list at once so COM1 is hidden or shown as soon as the property
            // changes.
            control.RefreshPorts();
        }

        private void cboPorts_DropDownOpened(object sender, EventArgs e) {
            // Rescanning on every open lets adapters attached after construction appear.
            this.RefreshPorts();
        }
    }
}
