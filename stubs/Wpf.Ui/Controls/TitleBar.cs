// Stand-in for the WPF-UI package (not served here): TitleBar, here a strip that shows a title.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// A strip at the top of a window's content that shows <see cref="Title"/>, or the window's own
    /// title when <see cref="Title"/> is not set. The window keeps its system title bar and buttons.
    /// </summary>
    public class TitleBar : Border
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(TitleBar), new PropertyMetadata(null));

        private readonly System.Windows.Controls.TextBlock _text = new() { Margin = new Thickness(12, 8, 12, 8) };

        /// <summary>
        /// The text shown; null shows the title of the window that holds the bar.
        /// </summary>
        public string? Title
        {
            get => (string?)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public TitleBar()
        {
            Child = _text;
            _text.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new Binding(nameof(Title)) { Source = this });
            Loaded += (s, e) =>
            {
                // The window is known only once the bar is in its tree.
                var window = Window.GetWindow(this);
                if (Title == null && window != null)
                    _text.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new Binding(nameof(Window.Title)) { Source = window });
            };
        }
    }
}
