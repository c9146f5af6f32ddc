/*
 * A WPF control that sends typed lines, or one of eight stored function-key texts, to an
 * IConnection and writes each command with its reply to the log view. Lines go out on the Send
 * button or Return. Clicking a key label swaps in an editing grid until SetKey stores the new
 * text. The connection's Print events reach the log only while chkShow is unchecked, and
 * SetConnection and the check handlers attach or detach that single handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrivoNex.UI
{
    /// <summary>
    /// Interaction logic for Terminal.xaml
    /// </summary>
    public partial class Terminal : UserControl
    {
        /// <summary>
        /// The function key being edited, 1 to 8; it stays -1 until a label is clicked, and SetKey
        /// ignores any value outside 1 to 8.
        /// </summary>
        private int _KeySet = -1;
        private IConnection _Connection;

        public Terminal()
        {
            InitializeComponent();
        }

        public void SetConnection(IConnection connection)
        {
            // Detaching from the old connection first stops its events from still reaching this
            // log.
            if(_Connection!=null)
                _Connection.Print -= Connection_Print;

            _Connection = connection;

            // A checked chkShow hides printed events, so the handler is attached only when it is
            // unchecked, in step with the check handlers.
            if (chkShow.IsChecked != true)
                _Connection.Print += Connection_Print;
        }
        private void Connection_Print(object sender, PrintEventArgs e)
        {
            // BeginInvoke queues the add on the control's dispatcher without blocking the thread
            // that raised Print.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                twlSerialLog.AddLine(e.ToString());
            }));
        }

        private void Send()
        {
            try
            {
                // Dropping LF and then splitting on CR turns CRLF text into lines, so "a\r\nb"
                // gives "a" and "b".
                string[] lines = txtToSend.Text.Replace("\n","").Split('\r');
                txtToSend.Text = "";
                foreach (var line in lines)
                {
                    SendToConnection(line);
                }
            }
            catch
            {
            }
        }

        private void SendToConnection(string line)
        {
            // Blank or whitespace-only lines, such as empty pieces from the split, send nothing.
            if (!string.IsNullOrWhiteSpace(line))
            {
                string s=line.Replace("\r","");
                string ret = null;
                // SendLineGet fills ret by reference, and the command and its reply are logged
                // together through PrintEventArgs.
                _Connection.SendLineGet(s, ref ret);
                PrintEventArgs e = new PrintEventArgs(line, ret);
                twlSerialLog.AddLine(e.ToString());
            }
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            Send();
        }

        private void txtToSend_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;
            // Only Return sends, and marking the key handled stops it from being processed any
            // further.
            Send();
            e.Handled = true;
        }

        private void chkShow_Checked(object sender, RoutedEventArgs e)
        {
            if (_Connection != null)
            {
                _Connection.Print -= Connection_Print;
            }
        }

        private void chkShow_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_Connection != null)
            {
                _Connection.Print += Connection_Print;
            }
        }

        /// <summary>
        /// Shows the editing grid labelled with the key number, focuses the text box and remembers
        /// id for SetKey.
        /// </summary>
        private void SetKeys(int id)
        {
            lblKeySet.Content = $"F{id}:";
            _KeySet = id;
            grdKeyDisplay.Visibility = Visibility.Collapsed;
            grdKeySet.Visibility = Visibility.Visible;
            txtKeyText.Focus();
            txtKeyText.SelectAll();
        }

        private void lbl1_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(1);
        }

        private void lbl2_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(2);
        }

        private void lbl3_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(3);
        }

        private void lbl4_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(4);
        }

        private void lbl5_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(5);
        }

        private void lbl6_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(6);
        }

        private void lbl7_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(7);
        }

        private void lbl8_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(8);
        }

        /// <summary>
        /// Copies the edited text to the label picked by _KeySet, clears the box and goes back to
        /// the display grid.
        /// </summary>
        private void SetKey()
        {
            switch (_KeySet)
            {
                case 1: lblF1.Content = txtKeyText.Text; break;
                case 2: lblF2.Content = txtKeyText.Text; break;
                case 3: lblF3.Content = txtKeyText.Text; break;
                case 4: lblF4.Content = txtKeyText.Text; break;
                case 5: lblF5.Content = txtKeyText.Text; break;
                case 6: lblF6.Content = txtKeyText.Text; break;
                case 7: lblF7.Content = txtKeyText.Text; break;
                case 8: lblF8.Content = txtKeyText.Text; break;
            }
            txtKeyText.Text = "";

            grdKeyDisplay.Visibility = Visibility.Visible;
            grdKeySet.Visibility = Visibility.Collapsed;
        }

        private void btnKeySet_Click(object sender, RoutedEventArgs e)
        {
            SetKey();
        }

        private void txtKeyText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SetKey();
            }
        }

        private void KeysPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // F1 to F8 send their label text along the same path as typed lines, so a blank label
            // sends nothing.
            switch(e.Key)
            {
                case Key.F1: SendToConnection(lblF1.Content.ToString()); break;
                case Key.F2: SendToConnection(lblF2.Content.ToString()); break;
                case Key.F3: SendToConnection(lblF3.Content.ToString()); break;
                case Key.F4: SendToConnection(lblF4.Content.ToString()); break;
                case Key.F5: SendToConnection(lblF5.Content.ToString()); break;
                case Key.F6: SendToConnection(lblF6.Content.ToString()); break;
                case Key.F7: SendToConnection(lblF7.Content.ToString()); break;
                case Key.F8: SendToConnection(lblF8.Content.ToString()); break;
            }

        }
    }
}
