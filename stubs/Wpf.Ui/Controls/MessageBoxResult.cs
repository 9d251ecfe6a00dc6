// Stand-in for the WPF-UI package (not served here): MessageBoxResult, how a MessageBox was ended.
namespace Wpf.Ui.Controls
{
    /// <summary>
    /// How a <see cref="MessageBox"/> was ended. Its only button is the close button, so None, as
    /// is closing the window itself.
    /// </summary>
    public enum MessageBoxResult
    {
        None,
    }
}
