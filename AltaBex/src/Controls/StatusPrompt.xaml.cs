/*
 * Exposes an image and a label text as dependency properties for the control's XAML to show. Apart
 * from that, the code-behind only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AltaBex.Controls
{
    /// <summary>
    /// Logika interakcji dla klasy StatusPrompt.xaml
    /// </summary>
    public partial class StatusPrompt : UserControl
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(StatusPrompt));

        /// <summary>
        /// Defaults to an empty string rather than null, so a reader gets "" before any value is
        /// set. ImageSource, above, has no default and starts as null.
        /// </summary>
        public static readonly DependencyProperty LabelContentProperty = DependencyProperty.Register(
                                                                        "LabelContent", typeof(string), typeof(StatusPrompt), new PropertyMetadata(string.Empty));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        public string LabelContent
        {
            get { return (string)GetValue(LabelContentProperty); }
            set { SetValue(LabelContentProperty, value); }
        }

        public StatusPrompt()
        {
            InitializeComponent();
        }
    }
}
