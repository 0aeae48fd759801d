/*
 * A user control that wraps a button and changes its content and colours while an operation runs.
 * Dependency properties hold the normal content, the loading text and optional loading brushes.
 * Setting RunningOperation to true applies the loading values; setting it back to false restores
 * ButtonContent and the control's own Background. New ButtonContent values are copied straight
 * into the inner button, and clicks are raised again as this control's Click event. Both property
 * callbacks do nothing while the inner button is still null.
 */
using AltaBex.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AltaBex.Controls
{
    /// <summary>
    /// Логика взаимодействия для ButtonWithLoadingOperation.xaml
    /// </summary>
    public partial class ButtonWithLoadingOperation : UserControl
    {
        public static readonly DependencyProperty InnerBorderBrushProperty = DependencyProperty.Register("InnerBorderBrush", typeof(Brush), typeof(ButtonWithLoadingOperation), new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// Null by default. While it stays null, the named Border's background is left alone both
        /// when entering and when leaving the loading state.
        /// </summary>
        public static readonly DependencyProperty LoadingBackgroundBrushProperty = DependencyProperty.Register("LoadingBackgroundBrush", typeof(Brush), typeof(ButtonWithLoadingOperation), new PropertyMetadata(null));
        
        /// <summary>
        /// Null by default. While it stays null, the inner button's Foreground is not touched in
        /// either state.
        /// </summary>
        public static readonly DependencyProperty LoadingTextBrushProperty = DependencyProperty.Register("LoadingTextBrush", typeof(Brush), typeof(ButtonWithLoadingOperation), new PropertyMetadata(null));

        /// <summary>
        /// Empty by default. An empty or null value keeps the normal content on the button while
        /// loading.
        /// </summary>
        public static readonly DependencyProperty ButtonContentOnLoadingProperty = DependencyProperty.Register("ButtonContentOnLoading", typeof(string), typeof(ButtonWithLoadingOperation), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The callback copies every new value into the inner button's Content, so the button
        /// follows this property even outside the loading state.
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register("ButtonContent", typeof(object), typeof(ButtonWithLoadingOperation), new PropertyMetadata(null, OnButtonContentChanged));
        
        /// <summary>
        /// Changing this flag drives the switch between the normal and the loading appearance in
        /// OnRunningOperationChanged.
        /// </summary>
        public static readonly DependencyProperty RunningOperationProperty = DependencyProperty.Register("RunningOperation", typeof(bool), typeof(ButtonWithLoadingOperation), new PropertyMetadata(false, OnRunningOperationChanged));
        
        public static readonly DependencyProperty WaitImagePositionProperty = DependencyProperty.Register("WaitImagePosition", typeof(Thickness), typeof(ButtonWithLoadingOperation), new PropertyMetadata(new Thickness(0)));

        public static readonly DependencyProperty WaitVisibilityProperty = DependencyProperty.Register("WaitVisibility", typeof(Visibility), typeof(ButtonWithLoadingOperation), new PropertyMetadata(Visibility.Collapsed, OnWaitVisibilityChanged));

        public Brush InnerBorderBrush
        {
            get { return (Brush)GetValue(InnerBorderBrushProperty); }
            set { SetValue(InnerBorderBrushProperty, value); }
        }
        
        public Brush LoadingBackgroundBrush
        {
            get { return (Brush)GetValue(LoadingBackgroundBrushProperty); }
            set { SetValue(LoadingBackgroundBrushProperty, value); }
        }

        public Brush LoadingTextBrush
        {
            get { return (Brush)GetValue(LoadingTextBrushProperty); }
            set { SetValue(LoadingTextBrushProperty, value); }
        }
        
        public string ButtonContentOnLoading
        {
            get { return (string)GetValue(ButtonContentOnLoadingProperty); }
            set { SetValue(ButtonContentOnLoadingProperty, value); }
        }
        
        public object ButtonContent
        {
            get { return GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }

        private static void OnButtonContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ButtonWithLoadingOperation;

            // Skips the update when the inner button has not been created yet, so nothing is
            // applied for that change.
            if (control is null || control.Button is null)
                return;

            control.Button.Content = e.NewValue;
        }

        public bool RunningOperation
        {
            get { return (bool)GetValue(RunningOperationProperty); }
            set { SetValue(RunningOperationProperty, value); }
        }

        private static void OnRunningOperationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ButtonWithLoadingOperation;

            if (control is null || control.Button is null)
                return;

            // Leaving the loading state restores ButtonContent and undoes only those changes whose
            // loading brush is set, because only those were applied on entry.
            if (control.RunningOperation is false)
            {
                control.Button.Content = control.ButtonContent;

                if (control.LoadingBackgroundBrush is not null)
                {
                    // The Border gets the control's Background back, not a value saved when
                    // loading began.
                    control.GetChildOfType<Border>("Border").Background = control.Background;
                }
                if (control.LoadingTextBrush is not null)
                {
                    // Foreground is set to black, not to a colour saved on entry.
                    control.Button.Foreground = Brushes.Black;
                }
            }
            else
            {
                // For example, with ButtonContentOnLoading set to "Saving..." the button shows
                // that text while running and ButtonContent again afterwards. With an empty string
                // it keeps ButtonContent throughout.
                if (!string.IsNullOrEmpty(control.ButtonContentOnLoading))
                {
                    control.Button.Content = control.ButtonContentOnLoading;
                }

                if (control.LoadingBackgroundBrush is not null)
                {
                    control.GetChildOfType<Border>("Border").Background = control.LoadingBackgroundBrush;                   
                }

                if (control.LoadingTextBrush is not null)
                {
                    control.Button.Foreground = control.LoadingTextBrush;
                }
            }            
        }

        public Thickness WaitImagePosition
        {
            get
            {
                // Any exception from reading or unboxing the value is swallowed, and a zero
                // Thickness is returned instead.
                try
                {
                    return (Thickness)GetValue(WaitImagePositionProperty);
                }
                catch { }
                return new Thickness();
            }
            set { SetValue(WaitImagePositionProperty, value); }
        }

        public Visibility WaitVisibility
        {
            get { return (Visibility)GetValue(WaitVisibilityProperty); }
            set { SetValue(WaitVisibilityProperty, value); }
        }

        private static void OnWaitVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        
        /// <summary>
        /// Raised with this control as sender, so callers subscribe here rather than to the inner
        /// button.
        /// </summary>
        public event RoutedEventHandler Click;      

        /// <summary>
        /// Passes the event args it receives to OnClick unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) => OnClick(e);

        /// <summary>
        /// Derived controls can override this to act on clicks. With no subscribers, the
        /// null-conditional call raises nothing.
        /// </summary>
        protected virtual void OnClick(RoutedEventArgs args) =>
            this.Click?.Invoke(this, args);
        
        /// <summary>
        /// InitializeComponent builds the XAML tree, including the inner button that the property
        /// callbacks need.
        /// </summary>
        public ButtonWithLoadingOperation()
        {
            InitializeComponent();
        }
    }
}
