/*
 * Code-behind for a button that shows an image next to a caption, with a normal and a disabled
 * image exposed as dependency properties. A change to ImageAlign moves the named Image and Caption
 * elements horizontally. Left puts the image on the left and the caption on the right, and Right
 * reverses them. Top, Bottom and Center change nothing here.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace AltaBex.Controls
{
    /// <summary>
    /// Interaction logic for ButtonWithImageCustom.xaml
    /// </summary>
    public partial class ButtonWithImageCustom
    {
        public enum ImageAlignment
        {
            Top,
            Bottom,
            Center,
            Left,
            Right
        }

        /// <summary>
        /// The default is Left. OnImageAlignPropertyChanged runs only when the value actually
        /// changes, so a control left at Left keeps the layout its XAML declares.
        /// </summary>
        public static readonly DependencyProperty ImageAlignProperty =
            DependencyProperty.Register("ImageAlign", typeof(ImageAlignment), typeof(ButtonWithImageCustom),
                new PropertyMetadata(ImageAlignment.Left, OnImageAlignPropertyChanged));

        /// <summary>
        /// Both image properties default to null and are typed BitmapImage, so a binding must
        /// supply an image object.
        /// </summary>
        public static readonly DependencyProperty ImageUrlProperty =
            DependencyProperty.Register("ImageUrl", typeof(BitmapImage), typeof(ButtonWithImageCustom), new PropertyMetadata(null));

        public static readonly DependencyProperty DisableImageUrlProperty =
            DependencyProperty.Register("DisableImageUrl", typeof(BitmapImage), typeof(ButtonWithImageCustom), new PropertyMetadata(null));

        [Description("The alignment of the image relative to the text.")]
        public ImageAlignment ImageAlign
        {
            get { return (ImageAlignment)GetValue(ImageAlignProperty); }
            set { SetValue(ImageAlignProperty, value); }
        }
        public BitmapImage ImageUrl
        {
            get { return (BitmapImage)GetValue(ImageUrlProperty); }
            set { SetValue(ImageUrlProperty, value); }
        }

        public BitmapImage DisableImageUrl
        {
            get { return (BitmapImage)GetValue(DisableImageUrlProperty); }
            set { SetValue(DisableImageUrlProperty, value); }
        }

        public ButtonWithImageCustom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only Image is checked for null before Caption is also written; both are elements named
        /// in the XAML. Example: changing from Left to Right sets the image to the right and the
        /// caption to the left. Changing from Left to Top leaves the left/right layout as it was.
        /// </summary>
        private static void OnImageAlignPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ButtonWithImageCustom)d;
            ImageAlignment newValue = (ImageAlignment)e.NewValue;
            if (button.Image != null)
            {
                if (newValue == ImageAlignment.Left)
                {
                    button.Image.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    button.Caption.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                }
                else if (newValue == ImageAlignment.Right)
                {
                    button.Image.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    button.Caption.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                }
            }
        }
    }
}
