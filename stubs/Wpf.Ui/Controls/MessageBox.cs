// Stand-in for the WPF-UI package (not served here): MessageBox, a modal window with a message and a close button.
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// A modal message window. The caller sets Title, Content (a string or an element),
    /// <see cref="ShowTitle"/> and <see cref="CloseButtonText"/>, then calls
    /// <see cref="ShowDialogAsync"/>.
    /// </summary>
    public class MessageBox : Window
    {
        /// <summary>
        /// Also shows the Title above the content, not only in the window's title bar.
        /// </summary>
        public bool ShowTitle { get; set; }

        /// <summary>
        /// Text of the button that closes the box.
        /// </summary>
        public string CloseButtonText { get; set; } = "Close";

        public MessageBox()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            MinWidth = 320;
            MaxWidth = 560;
        }

        /// <summary>
        /// Opens the box modally over the active window and ends when it closes. It returns at
        /// once: the box opens on the dispatcher's next turn, so a caller that does not await goes
        /// on while the box is open.
        /// </summary>
        public async Task<MessageBoxResult> ShowDialogAsync()
        {
            var body = new StackPanel { Margin = new Thickness(20) };

            if (ShowTitle)
            {
                body.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = Title,
                    FontSize = 18,
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(0, 0, 0, 12),
                });
            }

            // The caller's Content moves into the layout, under the title and above the button.
            var message = Content;
            Content = body;
            if (message != null)
                body.Children.Add(ContentDialog.ToElement(message));

            var close = new Button
            {
                Content = CloseButtonText,
                MinWidth = 96,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 16, 0, 0),
                IsCancel = true,
                IsDefault = true,
            };
            close.Click += (s, e) => Close();
            body.Children.Add(close);

            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (owner != null)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            Debug.WriteLine($"[MessageBox][ShowDialogAsync] {Title}");
            await Dispatcher.InvokeAsync(() => ShowDialog());
            return MessageBoxResult.None;
        }
    }
}
