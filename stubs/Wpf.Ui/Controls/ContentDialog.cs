// Stand-in for the WPF-UI package (not served here): ContentDialog, a dialog shown inside a host ContentPresenter.
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// A dialog drawn inside a window: <see cref="ShowAsync"/> puts a dimmed layer holding the title,
    /// the content and the buttons into the host presenter, and the task ends when a button is
    /// pressed or <see cref="Hide"/> is called. The host should cover the window, so the layer
    /// keeps clicks off the controls beneath.
    /// </summary>
    public class ContentDialog
    {
        private readonly ContentPresenter _host;
        private TaskCompletionSource<ContentDialogResult>? _shown;
        private object? _hostContentBefore;
        private StackPanel? _body;

        public ContentDialog(ContentPresenter host)
        {
            _host = host;
        }

        /// <summary>
        /// Shown above the content; a string or an element.
        /// </summary>
        public object? Title { get; set; }

        /// <summary>
        /// A string, shown wrapped, or an element.
        /// </summary>
        public object? Content { get; set; }

        /// <summary>
        /// Text of the button that ends the dialog with Primary; no button when empty.
        /// </summary>
        public string PrimaryButtonText { get; set; } = "";

        /// <summary>
        /// Text of the button that ends the dialog with Secondary; no button when empty.
        /// </summary>
        public string SecondaryButtonText { get; set; } = "";

        /// <summary>
        /// Text of the button that ends the dialog with None; no button when empty.
        /// </summary>
        public string CloseButtonText { get; set; } = "";

        /// <summary>
        /// Shows the dialog in the host and ends with the result of the button pressed, or the one
        /// given to <see cref="Hide"/>. A dialog already showing gives the same task.
        /// </summary>
        public Task<ContentDialogResult> ShowAsync()
        {
            if (_shown != null)
                return _shown.Task;

            _shown = new TaskCompletionSource<ContentDialogResult>();
            _body = new StackPanel();

            if (Title != null)
            {
                var title = new ContentPresenter { Content = Title, Margin = new Thickness(0, 0, 0, 12) };
                TextElement.SetFontSize(title, 18);
                TextElement.SetFontWeight(title, FontWeights.SemiBold);
                _body.Children.Add(title);
            }

            if (Content != null)
                _body.Children.Add(ToElement(Content));

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 16, 0, 0),
            };
            AddButton(buttons, PrimaryButtonText, ContentDialogResult.Primary);
            AddButton(buttons, SecondaryButtonText, ContentDialogResult.Secondary);
            AddButton(buttons, CloseButtonText, ContentDialogResult.None);
            _body.Children.Add(buttons);

            var box = new Border
            {
                Child = _body,
                Background = SystemColors.WindowBrush,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(20),
                MinWidth = 320,
                MaxWidth = 560,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };

            _hostContentBefore = _host.Content;
            _host.Content = new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)),
                Children = { box },
            };
            Debug.WriteLine($"[ContentDialog][ShowAsync] {Title}");

            return _shown.Task;
        }

        /// <summary>
        /// Takes the dialog out of the host and ends <see cref="ShowAsync"/> with
        /// <paramref name="result"/>. Does nothing when the dialog is not showing.
        /// </summary>
        public void Hide(ContentDialogResult result)
        {
            if (_shown == null)
                return;

            var shown = _shown;
            _shown = null;
            // Frees the caller's content element, so it can be shown again.
            _body?.Children.Clear();
            _body = null;
            _host.Content = _hostContentBefore;
            _hostContentBefore = null;
            Debug.WriteLine($"[ContentDialog][Hide] {result}");
            shown.TrySetResult(result);
        }

        /// <summary>
        /// A string shown wrapped, an element as it is, anything else in a ContentPresenter.
        /// </summary>
        internal static UIElement ToElement(object content)
        {
            return content switch
            {
                string text => new System.Windows.Controls.TextBlock { Text = text, TextWrapping = TextWrapping.Wrap },
                UIElement element => element,
                _ => new ContentPresenter { Content = content },
            };
        }

        private void AddButton(Panel panel, string text, ContentDialogResult result)
        {
            if (string.IsNullOrEmpty(text))
                return;

            var button = new Button
            {
                Content = text,
                MinWidth = 96,
                Margin = new Thickness(8, 0, 0, 0),
                Appearance = result == ContentDialogResult.Primary ? ControlAppearance.Primary : ControlAppearance.Secondary,
            };
            button.Click += (s, e) => Hide(result);
            panel.Children.Add(button);
        }
    }
}
