using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.toolkit.example/xaml", "Obtanix.ToolKit")]
[assembly: XmlnsPrefix("http://schemas.toolkit.example/xaml", "tk")]

[assembly: ThemeInfo(
    ResourceDictionaryLocation.None, //where theme specific resource dictionaries are located
                                     //(used if a resource is not found in the page,
                                     // or application resource dictionaries)
    ResourceDictionaryLocation.SourceAssembly //where the generic resource dictionary is located
                                              //(used if a resource is not found in the page,
                                              // app, or any theme specific resource dictionaries)
)]
