using System.Windows;

// Control styles (Themes/Generic.xaml) live in this assembly; there are no theme-specific
// dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
