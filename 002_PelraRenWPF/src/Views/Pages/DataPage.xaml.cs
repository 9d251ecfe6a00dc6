/*
 * Code-behind for the data page. It makes the page its own DataContext, so XAML binds through
 * ViewModel, and it forwards note text changes and note focus to the view model.
 */
using PelraRen.WPF.Models.Shared;
using PelraRen.WPF.ViewModels.Pages;
using System.Windows;
using System.Windows.Controls;

namespace PelraRen.WPF.Views.Pages
{
    /// <summary>
    /// DataPage.xaml 的互動邏輯
    /// </summary>
    public partial class DataPage : Page
    {
        public DataPageViewModel ViewModel { get; set; }
        public DataPage(DataPageViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;
            DataContext = this;
        }

        private void NoteTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a TextBox whose DataContext is a PfmData row passes that row on; any other
            // sender is ignored.
            if (sender is TextBox textBox && textBox.DataContext is PfmData pfmdata)
            {
                ViewModel.OnNoteTextChanged(pfmdata);
            }
        }

        private void NoteTextFocus(object sender, RoutedEventArgs e)
        {
            ViewModel.OnNoteTextFocus();
        }
    }
}
