/*
 * Keeps the given view model in ViewModel and uses the page itself as DataContext, so XAML
 * bindings start with ViewModel.
 */
using PelraRen.WPF.ViewModels.Pages;
using System.Windows.Controls;

namespace PelraRen.WPF.Views.Pages
{
    /// <summary>
    /// OverviewPage.xaml 的互動邏輯
    /// </summary>
    public partial class OverviewPage : Page
    {
        public OverviewPageViewModel ViewModel { get; set; }
        public OverviewPage(OverviewPageViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = this;
        }
    }
}
