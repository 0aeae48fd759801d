/*
 * Adds a caption to a ComboBox that shows while the drop-down is open and hides when it closes.
 * The caption text is rebuilt on each open and on each close from PrefixForExpandedList and
 * Caption. It is written into two named parts of the control's template, which comes from the
 * style found through the overridden default style key. If either string is empty, or either
 * template part is missing, nothing is changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AltaBex.ClassesExtension
{
    public class ComboBoxCustom : ComboBox
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(ComboBoxCustom));

        public static readonly DependencyProperty PrefixForExpandedListProperty =
            DependencyProperty.Register("PrefixForExpandedList", typeof(string), typeof(ComboBoxCustom));

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public string PrefixForExpandedList
        {
            get { return (string)GetValue(PrefixForExpandedListProperty); }
            set { SetValue(PrefixForExpandedListProperty, value); }
        }

        /// <summary>
        /// WPF then looks up a default style keyed by this type, so PART_HidingBorder and
        /// PART_ExpandedCaption must come from that style's template and not from ComboBox's.
        /// </summary>
        static ComboBoxCustom()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBoxCustom), new FrameworkPropertyMetadata(typeof(ComboBoxCustom)));
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);
            ChangeCaptionVisibility(Visibility.Visible);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            ChangeCaptionVisibility(Visibility.Collapsed);
        }

        /// <summary>
        /// The label's content is rewritten on every call, so a Caption changed while the list is
        /// closed shows on the next open. If GetTemplateChild returns null for either part, because
        /// no template is applied yet or the template lacks that name, neither part is touched.
        /// </summary>
        private void ChangeCaptionVisibility(Visibility visibility)
        {
            string newCaption = GetExpandedCaption();

            if (!string.IsNullOrEmpty(newCaption))
            {
                var hidingBorder = GetTemplateChild("PART_HidingBorder") as System.Windows.Controls.Border;
                var expandedCaption = GetTemplateChild("PART_ExpandedCaption") as System.Windows.Controls.Label;

                if (hidingBorder != null && expandedCaption != null)
                {
                    expandedCaption.Content = newCaption;
                    hidingBorder.Visibility = visibility;
                    expandedCaption.Visibility = visibility;
                }
            }
        }

        /// <summary>
        /// Example: prefix "Select" and Caption "Country" give "Select country"; only the first
        /// character of Caption is lower-cased. Returns null when either string is null or empty.
        /// </summary>
        private string GetExpandedCaption()
        {
            if (string.IsNullOrEmpty(Caption) || string.IsNullOrEmpty(PrefixForExpandedList))
                return null;

            return $"{PrefixForExpandedList} {char.ToLower(Caption[0])}{Caption.Substring(1)}";
        }
    }

}
