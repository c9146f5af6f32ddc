/*
 * Modal dialog that collects an unsigned whole-number code. ValidationFunctions.CheckIsUInt
 * filters each keystroke, and pressing Return raises the OK button's Click. OK parses the text
 * into _Input and closes the dialog with DialogResult true. Dialog() shows the window modally and
 * returns the parsed value together with the ShowDialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;



using Pulse.Util;

namespace Pulse.Windows
{
    /// <summary>
    /// Interaction logic for DevCodeInput.xaml
    /// </summary>
    public partial class DevCodeInput : Window
    {
        /// <summary>
        /// Starts at 0 and changes only when OK parses the text, so any other way of closing leaves
        /// Result() at 0.
        /// </summary>
        private uint _Input;

        public DevCodeInput()
        {
            InitializeComponent();

            // Any initial text is selected, so the first keystroke replaces it.
            this.tboxInput.SelectAll();
            _Input = 0;
        }

        public uint Result()
        {
            return _Input;
        }        

        private void tboxInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidationFunctions.CheckIsUInt(e);
        }

        private void tboxInput_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising Click on btnOK makes Return behave exactly like pressing OK.
                btnOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            uint code = 0;
            // Parsing fails on empty text or values above 4294967295 ("5000000000", say); _Input
            // then stays 0 while DialogResult is still true, so Dialog() returns (0, true).
            if (UInt32.TryParse(tboxInput.Text, out code))
            {
                _Input = code;
            }
            this.DialogResult = true;
            this.Close();
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key-up handled stops it from reaching handlers further down the
                // route, so one Return raises Click only once.
                e.Handled = true;
                btnOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.tboxInput.Focus();
        }

        public static Tuple<uint, bool?> Dialog()
        {
            DevCodeInput w = new DevCodeInput();
            var result = w.ShowDialog();
            return new Tuple<uint, bool?>(w.Result(), result);
        }
    }
}
