using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace torvizo_player.Controls
{
    /// <summary>
    /// The transport bar's button with the channel's logo.
    /// </summary>
    public sealed class DefaultLogoButton : Button
    {
        public DefaultLogoButton() => Content = LogoImage;

        public Image LogoImage { get; } = new Image { Width = 32, Height = 32 };
    }

    /// <summary>
    /// The EPG panel's button with the channel's logo.
    /// </summary>
    public sealed class ChannelLogoButton : Button
    {
        public ChannelLogoButton() => Content = LogoChannelView;

        public Image LogoChannelView { get; } = new Image { Width = 48, Height = 48 };
    }
}

namespace torvizo_player.Controls.OpenDialog
{
    public static class PlaylistFileDialog
    {
        public static string Pick()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Playlists (*.m3u;*.m3u8)|*.m3u;*.m3u8|All files (*.*)|*.*" };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}

namespace torvizo_player.Controls.MessageBox
{
    public enum MsgBoxResult
    {
        OK,
        No,
        Cancel
    }

    public static class PinDialog
    {
        /// <summary>
        /// Asks for the PIN: OK when it is the one set, No when it is wrong, Cancel when the dialog is closed.
        /// </summary>
        public static Task<MsgBoxResult> Show(string pin, DependencyObject owner)
        {
            var box = new PasswordBox { Margin = new Thickness(8), Width = 160 };
            var ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(8) };
            var window = new Window
            {
                Title = "PIN",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                Owner = Window.GetWindow(owner),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new StackPanel { Children = { box, ok, new Button { Content = "Cancel", IsCancel = true, Margin = new Thickness(8) } } }
            };
            ok.Click += (s, e) => window.DialogResult = true;

            return Task.FromResult(window.ShowDialog() != true ? MsgBoxResult.Cancel : box.Password == pin ? MsgBoxResult.OK : MsgBoxResult.No);
        }
    }
}

namespace torvizo_player.Pages.Other
{
    /// <summary>
    /// The wait overlay: a turning bar and a Cancel button.
    /// </summary>
    public sealed class PleaseWait : Border
    {
        private readonly ProgressBar arcs = new ProgressBar { IsIndeterminate = true, Width = 200, Height = 8, Margin = new Thickness(8) };
        private readonly Button cancel = new Button { Content = "Cancel", Margin = new Thickness(8) };

        public PleaseWait()
        {
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            Background = Brushes.White;
            Padding = new Thickness(16);
            Child = new StackPanel { Children = { new TextBlock { Text = "Please wait..." }, arcs, cancel } };
        }

        public event RoutedEventHandler CancelClick
        {
            add => cancel.Click += value;
            remove => cancel.Click -= value;
        }

        public bool IsArcsActive
        {
            get => arcs.IsIndeterminate;
            set => arcs.IsIndeterminate = value;
        }
    }
}
