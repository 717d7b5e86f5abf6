using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Playback;

namespace torvizo_player
{
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e) => new PlayerWindow().Show();
    }

    /// <summary>
    /// The main window: it hosts the player page.
    /// </summary>
    public sealed class PlayerWindow : Window
    {
        public PlayerWindow()
        {
            Title = "torvizo player";
            Width = 1280;
            Height = 760;
            Content = new Frame { Content = new PlayerPage(), NavigationUIVisibility = NavigationUIVisibility.Hidden };
        }
    }
}
