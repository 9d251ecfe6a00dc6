// Stand-in for the WPF-UI package (not served here): maps its XAML namespace to Wpf.Ui.Controls.
using System.Windows.Markup;

// XAML that declares xmlns:ui="http://schemas.lepo.co/wpfui/2022/xaml" finds the controls below.
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
