// Stand-in for the HandyControl WPF control library (not served by the package registry).
// Maps the library's XAML namespace onto the stand-in's CLR namespaces.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Data")]
[assembly: XmlnsPrefix("https://handyorg.github.io/handycontrol", "hc")]
