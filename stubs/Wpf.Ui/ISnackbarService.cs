// Stand-in for the WPF-UI package (not served here): ISnackbarService, the service that shows short messages in a window's SnackbarPresenter.
using Wpf.Ui.Controls;

namespace Wpf.Ui
{
    /// <summary>
    /// Holds the window's <see cref="SnackbarPresenter"/>, where short messages appear.
    /// </summary>
    public interface ISnackbarService
    {
        void SetSnackbarPresenter(SnackbarPresenter contentPresenter);

        void Show(string title, string message, ControlAppearance appearance, IconElement? icon, TimeSpan timeout);
    }
}
