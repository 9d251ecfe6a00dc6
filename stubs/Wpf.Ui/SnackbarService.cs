// Stand-in for the WPF-UI package (not served here): SnackbarService, shows short messages in a window's SnackbarPresenter.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Wpf.Ui.Controls;

namespace Wpf.Ui
{
    public class SnackbarService : ISnackbarService
    {
        private SnackbarPresenter? _presenter;

        public void SetSnackbarPresenter(SnackbarPresenter contentPresenter)
        {
            _presenter = contentPresenter;
        }

        /// <summary>
        /// Shows the title and message in the presenter, in place of any message shown before, and
        /// clears it after the timeout; a zero timeout keeps it until the next message. No caller
        /// hands in an icon, so none is drawn.
        /// </summary>
        public void Show(string title, string message, ControlAppearance appearance, IconElement? icon, TimeSpan timeout)
        {
            if (_presenter == null)
                return;

            var panel = new StackPanel
            {
                Margin = new Thickness(12),
                Background = appearance == ControlAppearance.Danger ? Brushes.MistyRose : Brushes.WhiteSmoke,
            };
            panel.Children.Add(new System.Windows.Controls.TextBlock { Text = title, FontWeight = FontWeights.SemiBold, Margin = new Thickness(12, 8, 12, 0) });
            panel.Children.Add(new System.Windows.Controls.TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12, 4, 12, 8) });
            _presenter.Content = panel;

            if (timeout <= TimeSpan.Zero)
                return;

            var timer = new DispatcherTimer { Interval = timeout };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                if (_presenter.Content == panel)
                    _presenter.Content = null;
            };
            timer.Start();
        }
    }
}
