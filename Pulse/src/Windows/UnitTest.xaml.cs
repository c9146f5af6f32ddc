/*
 * Shows a dome's identity fields and contrast, then polls its button state every 100 ms and
 * colours one rectangle per button: red until that button's bit has been seen, lime green after.
 * Bits are ORed into _ButtonState and nothing in this class clears them, so the display records
 * which buttons were pressed at least once while the window was open. The slider writes contrast
 * straight to the dome.
 */
using System;
using System.Windows;
using Pulsar;
using System.Windows.Media;
using System.Timers;

namespace Pulse.Windows
{
    /// <summary>
    /// Interaction logic for UnitTest.xaml
    /// </summary>
    public partial class UnitTest : Window
    {
        private Dome _Dome;
        /// <summary>
        /// Accumulated bitmask of every button bit reported so far; it only gains bits.
        /// </summary>
        private UInt32 _ButtonState = 0;
        private System.Timers.Timer _Timer;

        /// <summary>
        /// Each mask is a single bit, from bit 0 (1) to bit 19 (524288), paired with one rectangle
        /// in ReDraw.
        /// </summary>
        const UInt32 BUTTON_LEFT_MASK = 1;
        const UInt32 BUTTON_MENU_MASK = 2;
        const UInt32 BUTTON_OK_MASK = 4;
        const UInt32 BUTTON_DOWN_MASK = 8;
        const UInt32 BUTTON_UP_MASK = 16;
        const UInt32 BUTTON_RIGHT_MASK = 32;
        const UInt32 BUTTON_0_MASK = 64;
        const UInt32 BUTTON_1_MASK = 128;
        const UInt32 BUTTON_4_MASK = 256;
        const UInt32 BUTTON_7_MASK = 512;
        const UInt32 BUTTON_DEL_MASK = 1024;
        const UInt32 BUTTON_DOT_MASK = 2048;
        const UInt32 BUTTON_2_MASK = 4096;
        const UInt32 BUTTON_5_MASK = 8192;
        const UInt32 BUTTON_8_MASK = 16384;
        const UInt32 BUTTON_STOP_MASK = 32768;
        const UInt32 BUTTON_PLUS_MINUS_MASK = 65536;
        const UInt32 BUTTON_3_MASK = 131072;
        const UInt32 BUTTON_6_MASK = 262144;
        const UInt32 BUTTON_9_MASK = 524288;

        /// <summary>
        /// Constructor for static data
        /// </summary>
        public UnitTest(Dome dome)
        {
            InitializeComponent();

            // _Dome is assigned before the slider's Value is set, so a change handler raised by
            // that assignment already has a dome to write to.
            _Dome = dome;

            lblHWRev.Content = _Dome.HWRev;
            lblSerial.Content = _Dome.Serial;
            lblUID.Content = _Dome.UID;
            lblVersion.Content = _Dome.Version;
            SliderContrast.Value = _Dome.Contrast;

            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so
            // polls every 100 ms happen off the UI thread, until the window closes.
            _Timer = new Timer(100);
            _Timer.Elapsed += _Timer_Elapsed;
            _Timer.Start();
            Closed += (sender, e) => _Timer.Dispose();
        }

        private void _Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer during the query keeps a slow read from overlapping the next
            // tick. Example: state 5 and a reading of 2 give 7, a change, so ReDraw runs; a later
            // reading of 1 leaves 7 and nothing is redrawn.
            _Timer.Stop();
            var newButtonState = _Dome.GetButtonState();
            UInt32 combined = _ButtonState | newButtonState;
            if (combined != _ButtonState)
            {
                //change has occurred
                _ButtonState = combined;
                ReDraw();
            }
            _Timer.Start();
        }

        private void ReDraw()
        {
            // The rectangles belong to the UI thread, so the redraw is queued to its dispatcher
            // and reads _ButtonState when it runs, not when queued.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ReDrawIndividual(rectLeft, BUTTON_LEFT_MASK);
                ReDrawIndividual(rectMenu, BUTTON_MENU_MASK);
                ReDrawIndividual(rectOK, BUTTON_OK_MASK);
                ReDrawIndividual(rectDown, BUTTON_DOWN_MASK);
                ReDrawIndividual(rectUp, BUTTON_UP_MASK);
                ReDrawIndividual(rectRight, BUTTON_RIGHT_MASK);
                ReDrawIndividual(rect0, BUTTON_0_MASK);
                ReDrawIndividual(rect1, BUTTON_1_MASK);
                ReDrawIndividual(rect4, BUTTON_4_MASK);
                ReDrawIndividual(rect7, BUTTON_7_MASK);
                ReDrawIndividual(rectDel, BUTTON_DEL_MASK);
                ReDrawIndividual(rectDot, BUTTON_DOT_MASK);
                ReDrawIndividual(rect2, BUTTON_2_MASK);
                ReDrawIndividual(rect5, BUTTON_5_MASK);
                ReDrawIndividual(rect8, BUTTON_8_MASK);
                ReDrawIndividual(rectStop, BUTTON_STOP_MASK);
                ReDrawIndividual(rectPlusMinus, BUTTON_PLUS_MINUS_MASK);
                ReDrawIndividual(rect3, BUTTON_3_MASK);
                ReDrawIndividual(rect6, BUTTON_6_MASK);
                ReDrawIndividual(rect9, BUTTON_9_MASK);
            }));
        }


        private void ReDrawIndividual(System.Windows.Shapes.Rectangle rect, UInt32 mask)
        {
            if((_ButtonState & mask) == 0)
            {
                rect.Fill = Brushes.Red;
            }else
            {
                rect.Fill = Brushes.LimeGreen;
            }
        }

        private void btnSetContrast_Click(object sender, RoutedEventArgs e)
        {
            _Dome.SetContrastPoint();
        }

        private void SliderContrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The byte cast drops the fraction, so 42.9 becomes 42.
            _Dome.Contrast = (byte)e.NewValue;
        }
    }
}
