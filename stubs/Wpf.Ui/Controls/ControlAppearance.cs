// Stand-in for the WPF-UI package (not served here): ControlAppearance, the look asked of a button or snackbar.
namespace Wpf.Ui.Controls
{
    /// <summary>
    /// The look a caller asks of a <see cref="Button"/> or a snackbar.
    /// </summary>
    public enum ControlAppearance
    {
        Primary,
        Secondary,
        Light,
        Danger,
    }
}
