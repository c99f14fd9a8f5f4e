// Replacement for the unserved Prism library: maps the XAML namespace http://prismlibrary.com/ (prism:RegionManager.RegionName).
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
