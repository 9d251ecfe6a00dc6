// Stand-in for the WPF-UI package (not served here): FluentWindow, here a plain WPF Window.
using System.Windows;

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// The base of the program's windows. A plain <see cref="Window"/> with the system title bar.
    /// </summary>
    public class FluentWindow : Window
    {
    }
}
