using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AltaBex.Extensions;

namespace AltaBex.DialogWindow
{
    /// <summary>
    /// Modal message with an image and one (OK) or two (OK, Cancel) buttons whose labels the caller
    /// gives. SelectedButton tells which button closed it; an action given for that button runs
    /// before the dialog closes.
    /// </summary>
    public partial class MessageBox : Window
    {
        private readonly Dictionary<DialogResult, Action> buttonActions;

        public DialogResult SelectedButton { get; private set; } = DialogWindow.DialogResult.None;

        public MessageBox(string text, string caption, MessageBoxButtons buttons, string[] buttonLabels, Image image)
            : this(text, caption, buttons, buttonLabels, image, null, null)
        {
        }

        /// <summary>
        /// A missing label falls back to "OK" or "Cancel". An image without a source is not shown.
        /// The image is released when the dialog closes, so the caller may show it in another
        /// dialog.
        /// </summary>
        public MessageBox(string text, string caption, MessageBoxButtons buttons, string[] buttonLabels, Image image, Window owner, Dictionary<DialogResult, Action> actions)
        {
            InitializeComponent();
            Title = caption ?? string.Empty;
            MessageText.Text = text ?? string.Empty;
            buttonActions = actions ?? new Dictionary<DialogResult, Action>();

            if (owner != null)
            {
                Owner = owner;
            }

            if (image?.Source != null)
            {
                ImageHost.Child = image;
            }
            else
            {
                ImageHost.Visibility = Visibility.Collapsed;
            }

            AddButton(DialogWindow.DialogResult.OK, GetLabel(buttonLabels, 0, "OK"));
            if (buttons == MessageBoxButtons.OKCancel)
            {
                AddButton(DialogWindow.DialogResult.Cancel, GetLabel(buttonLabels, 1, "Cancel"));
            }

            Closed += (sender, e) => ImageHost.Child = null;
        }

        /// <summary>
        /// Like the constructor, but the text may carry the markup of TextBlockExtensions: colours,
        /// links and centring.
        /// </summary>
        public static MessageBox CreateAdapted(string text, string caption, MessageBoxButtons buttons, string[] buttonLabels, Image image)
        {
            return CreateAdapted(text, caption, buttons, buttonLabels, image, null, null);
        }

        public static MessageBox CreateAdapted(string text, string caption, MessageBoxButtons buttons, string[] buttonLabels, Image image, Window owner, Dictionary<DialogResult, Action> actions)
        {
            MessageBox messageBox = new MessageBox(text, caption, buttons, buttonLabels, image, owner, actions);
            messageBox.MessageText.ApplyStyling();
            return messageBox;
        }

        private static string GetLabel(string[] labels, int index, string defaultLabel)
        {
            return labels != null && labels.Length > index && !string.IsNullOrEmpty(labels[index]) ? labels[index] : defaultLabel;
        }

        private void AddButton(DialogResult result, string label)
        {
            Button button = new Button
            {
                Content = label,
                MinWidth = 90,
                Margin = new Thickness(5, 0, 0, 0),
                IsDefault = result == DialogWindow.DialogResult.OK,
                IsCancel = result == DialogWindow.DialogResult.Cancel
            };
            button.Click += (sender, e) =>
            {
                SelectedButton = result;
                if (buttonActions.TryGetValue(result, out Action action))
                {
                    action?.Invoke();
                }
                // ShowDialog returns true for OK and false for Cancel.
                DialogResult = result == DialogWindow.DialogResult.OK;
            };
            ButtonsPanel.Children.Add(button);
        }
    }
}
