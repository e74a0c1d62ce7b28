// Stand-in for the embedded-browser process: its window, which shows the page address instead of the page.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MassPlanner.Browser
{
    /// <summary>
    /// Small window for the account: the current page address and, for a manual login, a button
    /// that confirms the login to the main program. Closing it only hides it.
    /// </summary>
    public class BrowserWindow : Window
    {
        private readonly TextBlock pageText = new TextBlock { Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap };
        private readonly Button confirmButton = new Button { Content = "Confirm login", Margin = new Thickness(10), Padding = new Thickness(10, 4, 10, 4), HorizontalAlignment = HorizontalAlignment.Left, Visibility = Visibility.Collapsed };

        public event Action ConfirmClicked;
        public event Action HiddenByUser;

        public BrowserWindow(string accountName)
        {
            Title = accountName;
            Width = 500;
            SizeToContent = SizeToContent.Height;
            confirmButton.Click += (s, e) => ConfirmClicked?.Invoke();
            var panel = new StackPanel();
            panel.Children.Add(pageText);
            panel.Children.Add(new TextBlock { Margin = new Thickness(10, 0, 10, 10), Text = "This browser stand-in shows no web pages." });
            panel.Children.Add(confirmButton);
            Content = panel;
        }

        public void SetPage(string url)
        {
            pageText.Text = "Page: " + url;
        }

        public void ShowPage()
        {
            Show();
            Activate();
        }

        public void ShowConfirmButton()
        {
            confirmButton.Visibility = Visibility.Visible;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
            HiddenByUser?.Invoke();
            base.OnClosing(e);
        }
    }
}
