/*
 * Code-behind for a user control whose visuals are defined in its XAML. It adds a Fill brush
 * dependency property that defaults to orange and can be set, bound or styled per instance.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PrivoNex.UI
{
    public partial class SpinningCircles : UserControl
    {
          #region Spinny circle
        /// <summary>
        /// Each instance that leaves Fill unset reads this shared default, Brushes.Orange.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
           DependencyProperty.Register("Fill",
          typeof(Brush), typeof(SpinningCircles),
          new UIPropertyMetadata(Brushes.Orange));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue, because WPF bindings and XAML set
        /// the dependency property directly and skip this setter.
        /// </summary>
        public Brush Fill
        {
            get
            {
                return (Brush)GetValue(FillProperty);
            }
            set
            {
                SetValue(FillProperty, value);
            }
        }
        #endregion //Spinny circle

        public SpinningCircles()
        {
            // Builds the visual tree from the XAML; that tree does not exist until this call runs.
            InitializeComponent();
        }
    }
}
