// Stand-in for the WPF-UI package (not served here): Button, a WPF Button with an Appearance.
using System.Windows;

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// A plain <see cref="System.Windows.Controls.Button"/>. <see cref="Appearance"/> Primary draws
    /// it in the system highlight colours; the others keep the default look.
    /// </summary>
    public class Button : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty AppearanceProperty = DependencyProperty.Register(
            nameof(Appearance), typeof(ControlAppearance), typeof(Button),
            new PropertyMetadata(ControlAppearance.Secondary, OnAppearanceChanged));

        /// <summary>
        /// The look of the button; Secondary by default.
        /// </summary>
        public ControlAppearance Appearance
        {
            get => (ControlAppearance)GetValue(AppearanceProperty);
            set => SetValue(AppearanceProperty, value);
        }

        private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (Button)d;
            if ((ControlAppearance)e.NewValue == ControlAppearance.Primary)
            {
                button.Background = SystemColors.HighlightBrush;
                button.Foreground = SystemColors.HighlightTextBrush;
            }
            else
            {
                button.ClearValue(BackgroundProperty);
                button.ClearValue(ForegroundProperty);
            }
        }
    }
}
