// Stand-in for the WPF-UI package (not served here): ContentDialogResult, the button that ended a ContentDialog.
namespace Wpf.Ui.Controls
{
    /// <summary>
    /// Which button ended a <see cref="ContentDialog"/>: None is the close button or <see cref="ContentDialog.Hide"/> with None.
    /// </summary>
    public enum ContentDialogResult
    {
        None,
        Primary,
        Secondary,
    }
}
