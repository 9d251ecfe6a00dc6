/*
 * Stores the injected view model and makes the page its own DataContext, so XAML bindings reach
 * the view model through the ViewModel property.
 */
using PelraRen.WPF.ViewModels.Pages;
using System.Windows.Controls;

namespace PelraRen.WPF.Views.Pages
{
    /// <summary>
    /// InitializePage.xaml 的互動邏輯
    /// </summary>
    public partial class InitializePage : Page
    {
        public InitializePageViewModel ViewModel { get; set; }
        public InitializePage(InitializePageViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = this;
        }
    }
}
