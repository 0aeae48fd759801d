/*
 * Wraps an inner DatePicker named PART_DatePickerCustom and keeps its date in step with this
 * control's SelectedDate in both directions. When the user picks a date, it flows out through
 * OnInternalDatePickerSelectedDateChanged into SelectedDate. A change to SelectedDate, from code
 * or a binding, runs OnSelectedDateChanged, which raises SelectedDateChanged and writes the date
 * back into the inner picker. The round trip stops because both the dependency property and the
 * inner picker react only to a value that differs from the current one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AltaBex.Controls
{
    /// <summary>
    /// Логика взаимодействия для DatePickerCustom.xaml
    /// </summary>
    public partial class DatePickerCustom : UserControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
                                                                    nameof(Caption), typeof(string), typeof(DatePickerCustom));

        /// <summary>
        /// Binds two-way by default, so a plain binding on SelectedDate writes the user's choice
        /// back to its source without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(
                                                                        nameof(SelectedDate), typeof(DateTime?), typeof(DatePickerCustom),
                                                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateChanged));

        public DatePickerCustom()
        {
            InitializeComponent();

            // Subscribed after InitializeComponent, because PART_DatePickerCustom exists only once
            // the XAML has loaded.
            PART_DatePickerCustom.SelectedDateChanged += OnInternalDatePickerSelectedDateChanged;
        }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
        public DateTime? SelectedDate 
        { 
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }
        public event EventHandler<SelectionChangedEventArgs> SelectedDateChanged;

        private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DatePickerCustom)?.OnSelectedDateChanged((DateTime?)e.NewValue, (DateTime?)e.OldValue);
        }

        /// <summary>
        /// The args reuse DatePicker's routed event identity. Their one-element removed and added
        /// lists hold the old and new date, and either can be null when the date is cleared.
        /// Handlers run before the inner picker is given the new date.
        /// </summary>
        protected virtual void OnSelectedDateChanged(DateTime? newValue, DateTime? oldValue = null)
        {
            if (SelectedDateChanged != null)
            {
                var args = new SelectionChangedEventArgs(DatePicker.SelectedDateChangedEvent, new[] { oldValue }, new[] { newValue });
                SelectedDateChanged(this, args);
            }

            // When the change began in the inner picker, this assigns the date it already holds,
            // so it raises no further change.
            PART_DatePickerCustom.SelectedDate = newValue;
        }

        /// <summary>
        /// Copies the inner picker's date outward so that bindings on SelectedDate see the user's
        /// choice; the property's change callback raises SelectedDateChanged.
        /// </summary>
        private void OnInternalDatePickerSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedDate = PART_DatePickerCustom.SelectedDate;
        }
    }
}
