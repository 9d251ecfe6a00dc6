// Stand-in for the WPF-UI package (not served here): SnackbarService, holds a window's SnackbarPresenter.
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
    }
}
