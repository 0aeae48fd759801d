/*
 * Declares three dependency properties, ImageSource, ImageMargin and InnerDimension, for the
 * control's XAML to use. Apart from that, the code-behind only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AltaBex.Controls
{
    /// <summary>
    /// Interaction logic for LoadControl.xaml
    /// </summary>
    public partial class LoadControl : UserControl
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(LoadControl));

        /// <summary>
        /// No default is given, so the margin starts at Thickness's default of zero on every side.
        /// ImageSource likewise starts as null.
        /// </summary>
        public static readonly DependencyProperty ImageMarginProperty =
            DependencyProperty.Register("ImageMargin", typeof(Thickness), typeof(LoadControl));

        /// <summary>
        /// The d suffix makes the default a double. The default's type must match the registered
        /// type exactly, or registration throws.
        /// </summary>
        public static readonly DependencyProperty InnerDimensionProperty =
            DependencyProperty.Register("InnerDimension", typeof(double), typeof(LoadControl), new PropertyMetadata(42d));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        public Thickness ImageMargin
        {
            get { return (Thickness)GetValue(ImageMarginProperty); }
            set { SetValue(ImageMarginProperty, value); }
        }
        public double InnerDimension
        {
            get { return (double)GetValue(InnerDimensionProperty); }
            set { SetValue(InnerDimensionProperty, value); }
        }

        public LoadControl()
        {
            InitializeComponent();
        }
    }
}
