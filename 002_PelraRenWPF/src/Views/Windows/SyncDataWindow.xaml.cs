/*
 * Lets the view model close this window through its RequestClose event. The window is its own
 * DataContext from before InitializeComponent, so XAML binds via ViewModel.
 */
using PelraRen.WPF.ViewModels.Windows;
using Wpf.Ui.Controls;

namespace PelraRen.WPF.Views.Windows
{
    /// <summary>
    /// Interaction logic for SyncDataWindow.xaml
    /// </summary>
    public partial class SyncDataWindow : FluentWindow
    {
        public SyncDataWindowViewModel ViewModel { get; set; }
        public SyncDataWindow(SyncDataWindowViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = this;

            InitializeComponent();

            ViewModel.RequestClose += OnRequestClose;
        }

        private void OnRequestClose()
        {
            this.Close();
        }
    }
}
