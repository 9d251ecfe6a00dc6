// Stand-in for the WPF-UI package (not served here): IconElement, the base type of an icon.
using System.Windows;

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// The base type of an icon that a caller hands to a snackbar. This stand-in ships no icon set;
    /// a caller derives its own and draws it.
    /// </summary>
    public abstract class IconElement : FrameworkElement
    {
    }
}
