/*
 * Closes the window when the view model raises RequestClose. DataContext is assigned before
 * InitializeComponent, so bindings through ViewModel work as soon as the XAML is loaded.
 */
using PelraRen.WPF.ViewModels.Windows;
using Wpf.Ui.Controls;

namespace PelraRen.WPF.Views.Windows
{
    /// <summary>
    /// Interaction logic for SwitchUserWindow.xaml
    /// </summary>
    public partial class SwitchUserWindow : FluentWindow
    {
        public SwitchUserWindowViewModel ViewModel { get; set; }
        public SwitchUserWindow(SwitchUserWindowViewModel viewModel)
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
