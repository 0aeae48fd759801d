using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AltaBex.Controls
{
    /// <summary>
    /// Text box for an IPv4 address with a caption above it and an error caption below it while
    /// the text is not empty and not four dot-separated numbers of 0-255.
    /// </summary>
    public partial class TextBoxIPAddress : UserControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(TextBoxIPAddress), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ErrorCaptionProperty =
            DependencyProperty.Register("ErrorCaption", typeof(string), typeof(TextBoxIPAddress), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Binds two-way by default, so a bound source gets the typed address.
        /// </summary>
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register("Address", typeof(string), typeof(TextBoxIPAddress),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAddressChanged));

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public string ErrorCaption
        {
            get { return (string)GetValue(ErrorCaptionProperty); }
            set { SetValue(ErrorCaptionProperty, value); }
        }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public TextBoxIPAddress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// "192.168.0.10" is valid; "192.168.0" and "192.168.0.300" are not.
        /// </summary>
        public static bool IsValidAddress(string address)
        {
            string[] parts = address.Split('.');
            return parts.Length == 4 && parts.All(p => p.Length > 0 && p.Length <= 3 && p.All(char.IsDigit)) && IPAddress.TryParse(address, out _);
        }

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TextBoxIPAddress;
            string address = e.NewValue as string;

            if (control?.PART_Error != null)
            {
                control.PART_Error.Visibility = string.IsNullOrEmpty(address) || IsValidAddress(address) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Only digits and dots can be typed.
        /// </summary>
        private void PART_Address_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(c => char.IsDigit(c) || c == '.');
        }
    }
}
