/*
 * Settings page code-behind that receives its view model in the constructor and exposes it to XAML
 * bindings through ViewModel.
 */
using PelraRen.WPF.ViewModels.Pages;

namespace PelraRen.WPF.Views.Pages;

public partial class SettingsPage
{
    public SettingsPageViewModel ViewModel { get; set; }

    public SettingsPage(SettingsPageViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = this;
    }
}
