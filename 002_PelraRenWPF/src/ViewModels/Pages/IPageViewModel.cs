namespace PelraRen.WPF.ViewModels.Pages
{
    /// <summary>
    /// Marks the page view models; it holds no members.
    /// </summary>
    public interface IPageViewModel
    {
    }
}
