/*
 * Makes the page its own DataContext so XAML binds through ViewModel. It passes the height and
 * weight fields' LostFocus events to the matching view model methods.
 */
using PelraRen.WPF.ViewModels.Pages;
using System.Windows;
using System.Windows.Controls;

namespace PelraRen.WPF.Views.Pages
{
    /// <summary>
    /// ProfilePage.xaml 的互動邏輯
    /// </summary>
    public partial class ProfilePage : Page
    {
        public ProfilePageViewModel ViewModel { get; set; }
        public ProfilePage(ProfilePageViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = this;
        }

        private void ProfileHeightLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.OnProfileHeightLostFocus();
        }

        private void ProfileWeightLostFocus(object sender, RoutedEventArgs e)
        {
            ViewModel.OnProfileWeightLostFocus();
        }
    }
}
