using System.Windows;
using System.Windows.Controls;

namespace AltaBex.Controls
{
    /// <summary>
    /// A check box drawn as a switch, with its text beside it.
    /// </summary>
    public partial class CheckboxToggleSwitch : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(CheckboxToggleSwitch), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Binds two-way by default, so a bound source follows the switch.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckboxToggleSwitch),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public CheckboxToggleSwitch()
        {
            InitializeComponent();
        }
    }
}
