using System.Windows;

namespace Luancher;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
