/*
 * Code-behind for a single-circle variant of the spinner control whose visuals are defined in its
 * XAML. It adds its own Fill brush dependency property that defaults to purple and can be set,
 * bound or styled per instance.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PrivoNex.UI
{
    public partial class SpinningCircles_Single : UserControl
    {
        #region Spinny circle
        /// <summary>
        /// Registered with this class as owner, so it is separate from SpinningCircles.Fill and has
        /// its own purple default.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
           DependencyProperty.Register("Fill",
          typeof(Brush), typeof(SpinningCircles_Single),
          new UIPropertyMetadata(Brushes.Purple));

        /// <summary>
        /// Keep this wrapper to plain GetValue and SetValue calls: bindings and XAML skip it, so
        /// any extra logic here would not run for them.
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



        public SpinningCircles_Single()
        {
            // Builds the visual tree from the XAML before the control is used.
            InitializeComponent();
        }
    }
}
