// Stand-in for the WPF-UI package (not served here): TextBlock, here the plain WPF TextBlock.
namespace Wpf.Ui.Controls
{
    /// <summary>
    /// A plain <see cref="System.Windows.Controls.TextBlock"/>.
    /// </summary>
    public class TextBlock : System.Windows.Controls.TextBlock
    {
    }
}
