// Stand-in for the WPFCustomMessageBox library (no registry serves it): a small modal WPF dialog whose buttons carry the texts the caller gives.
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace WPFCustomMessageBox
{
    public static class CustomMessageBox
    {
        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText)
        {
            return Show(messageBoxText, caption, MessageBoxImage.None, MessageBoxResult.OK, okButtonText, MessageBoxResult.OK);
        }

        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText, MessageBoxImage icon)
        {
            return Show(messageBoxText, caption, icon, MessageBoxResult.OK, okButtonText, MessageBoxResult.OK);
        }

        /// <summary>
        /// Closing the dialog without a button counts as No.
        /// </summary>
        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText, MessageBoxImage icon)
        {
            return Show(messageBoxText, caption, icon, MessageBoxResult.No,
                yesButtonText, MessageBoxResult.Yes, noButtonText, MessageBoxResult.No);
        }

        /// <param name="result">Returned when the dialog is closed without a button.</param>
        /// <param name="buttons">Pairs of button text and the result that button returns; the first one is the default button.</param>
        static MessageBoxResult Show(string text, string caption, MessageBoxImage icon, MessageBoxResult result, params object[] buttons)
        {
            Window dlg = new Window
            {
                Title = caption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            Window owner = Application.Current == null ? null : Application.Current.MainWindow;
            if (owner != null && owner.IsVisible)
            {
                dlg.Owner = owner;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            for (int i = 0; i < buttons.Length; i += 2)
            {
                Button btn = new Button { Content = buttons[i], Tag = buttons[i + 1], IsDefault = i == 0, MinWidth = 75, Margin = new Thickness(8, 12, 0, 0), Padding = new Thickness(8, 2, 8, 2) };
                btn.Click += (s, e) =>
                {
                    result = (MessageBoxResult)((Button)s).Tag;
                    dlg.Close();
                };
                buttonPanel.Children.Add(btn);
            }

            DockPanel panel = new DockPanel { Margin = new Thickness(12) };
            DockPanel.SetDock(buttonPanel, Dock.Bottom);
            panel.Children.Add(buttonPanel);

            Icon sysIcon = SystemIconFor(icon);
            if (sysIcon != null)
            {
                System.Windows.Controls.Image img = new System.Windows.Controls.Image
                {
                    Source = Imaging.CreateBitmapSourceFromHIcon(sysIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()),
                    Width = 32,
                    Height = 32,
                    Margin = new Thickness(0, 0, 12, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                };
                DockPanel.SetDock(img, Dock.Left);
                panel.Children.Add(img);
            }
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 520 });

            dlg.Content = panel;
            dlg.ShowDialog();
            return result;
        }

        static Icon SystemIconFor(MessageBoxImage icon)
        {
            switch (icon)
            {
                case MessageBoxImage.Error:
                    return SystemIcons.Error;
                case MessageBoxImage.Question:
                    return SystemIcons.Question;
                case MessageBoxImage.Warning:
                    return SystemIcons.Warning;
                case MessageBoxImage.Information:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }
    }
}
