/*
 * Binds a BLEScanViewModel as the window's data context and closes the window when the view model
 * raises RequestClose.
 */
using DeviceCommToolkit.WPF.ViewModels;
using System.Windows;
using Wpf.Ui.Controls;

namespace DeviceCommToolkit.WPF.Views
{
    public partial class BLEScanView : FluentWindow
    {
        public BLEScanViewModel ViewModel { get; }

        public BLEScanView(BLEScanViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = ViewModel;

            // The result flag is ignored, so any RequestClose closes the window.
            ViewModel.RequestClose += (result) => Close();
        }
    }
}
