/*
 * A user control that wraps an inner Button and a RotateImage element. It copies ButtonContent
 * into the button and WaitVisibility into the image through property-changed callbacks rather than
 * bindings. It also re-raises the inner button's click as its own Click event. Each callback
 * returns early if the control or its target element is null.
 */
using System.Windows;
using System.Windows.Controls;

namespace AltaBex.Controls
{
    /// <summary>
    /// Логика взаимодействия для ButtonWithLoadingOperation1.xaml
    /// </summary>
    public partial class ButtonWithLoadingOperation1 : UserControl
    {
        /// <summary>
        /// Defaults to null. The callback fires only on a change, so until a value is set the inner
        /// button keeps whatever content its XAML gives it.
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register("ButtonContent", typeof(object), typeof(ButtonWithLoadingOperation1), 
                new PropertyMetadata(null, OnButtonContentChanged));

        private static void OnButtonContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ButtonWithLoadingOperation1;

            if (control == null || control.Button == null)
                return;

            control.Button.Content = e.NewValue;
        }

        public object ButtonContent
        {
            get { return GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }

        /// <summary>
        /// Defaults to Collapsed. As with ButtonContent, the callback runs only on a change, so the
        /// image starts with the visibility set in the XAML.
        /// </summary>
        public static readonly DependencyProperty WaitVisibilityProperty =
            DependencyProperty.Register("WaitVisibility", typeof(Visibility), typeof(ButtonWithLoadingOperation1),
                new PropertyMetadata(Visibility.Collapsed, OnWaitVisibilityChanged));

        private static void OnWaitVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ButtonWithLoadingOperation1;

            if (control == null || control.RotateImage == null)
                return;
            
            control.RotateImage.Visibility = (Visibility)e.NewValue;
        }

        public Visibility WaitVisibility
        {
            get { return (Visibility)GetValue(WaitVisibilityProperty); }
            set { SetValue(WaitVisibilityProperty, value); }
        }

        /// <summary>
        /// Raised with this control as the sender. The RoutedEventArgs from the inner button's
        /// click are passed through unchanged.
        /// </summary>
        public event RoutedEventHandler Click;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OnClick(e);
        }

        /// <summary>
        /// An override that does not call the base method stops Click from being raised.
        /// </summary>
        protected virtual void OnClick(RoutedEventArgs args)
        {
            Click?.Invoke(this, args);
        }

        public ButtonWithLoadingOperation1()
        {
            InitializeComponent();
        }
    }
}
