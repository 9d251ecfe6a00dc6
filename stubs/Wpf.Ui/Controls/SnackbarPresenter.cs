// Stand-in for the WPF-UI package (not served here): SnackbarPresenter, the place where snackbars show.
using System.Windows.Controls;

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// The place in a window where <see cref="Wpf.Ui.SnackbarService"/> shows its messages. Empty,
    /// and so invisible, while no message shows.
    /// </summary>
    public class SnackbarPresenter : ContentPresenter
    {
    }
}
