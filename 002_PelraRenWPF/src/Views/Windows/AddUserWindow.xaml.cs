/*
 * Closes the window when the view model raises RequestClose. DataContext is set before
 * InitializeComponent, so bindings through ViewModel resolve while the XAML loads.
 */
using PelraRen.WPF.ViewModels.Windows;
using Wpf.Ui.Controls;

namespace PelraRen.WPF.Views.Windows
{
    /// <summary>
    /// Interaction logic for AddUserWindow.xaml
    /// </summary>
    public partial class AddUserWindow : FluentWindow
    {
        public AddUserWindowViewModel ViewModel { get; set; }
        public AddUserWindow(AddUserWindowViewModel viewModel)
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
