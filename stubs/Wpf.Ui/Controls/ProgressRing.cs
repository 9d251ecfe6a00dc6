// Stand-in for the WPF-UI package (not served here): ProgressRing, here an indeterminate WPF ProgressBar.
using System.Windows.Controls;

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// A busy indicator: an indeterminate <see cref="ProgressBar"/>, unless the caller sets
    /// IsIndeterminate to false and a Value.
    /// </summary>
    public class ProgressRing : ProgressBar
    {
        public ProgressRing()
        {
            // Set here so that XAML attributes, applied after the constructor, still win.
            IsIndeterminate = true;
            Height = 6;
        }
    }
}
