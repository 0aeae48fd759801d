/*
 * A user control for a combo box entry that carries an image. It exposes ImageSource as a
 * dependency property, so it can be set from markup or bound.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AltaBex.Controls
{
    /// <summary>
    /// Логика взаимодействия для ComboBoxItemWithImage.xaml
    /// </summary>
    public partial class ComboBoxItemWithImage : UserControl
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ComboBoxItemWithImage), new PropertyMetadata(null));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        
        /// <summary>
        /// InitializeComponent loads the control's markup. ImageSource stays null until a caller
        /// sets it.
        /// </summary>
        public ComboBoxItemWithImage()
        {
            InitializeComponent();
        }
    }
}
