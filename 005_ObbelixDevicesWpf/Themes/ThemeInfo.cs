using System.Windows;

// Themes/Generic.xaml holds the default style of FanCustomControl and the implicit data templates of the
// view models that device consoles show as their content (found through the theme of the view models' assembly).
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
