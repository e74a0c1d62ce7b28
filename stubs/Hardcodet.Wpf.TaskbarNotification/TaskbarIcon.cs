// Stand-in for the TaskbarIcon of Hardcodet.Wpf.TaskbarNotification (not served): a WPF element
// that shows the application's icon in the notification area through WinForms NotifyIcon.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

[assembly: System.Windows.Markup.XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Tray icon: a double-click runs <see cref="DoubleClickCommand"/>, a right-click opens the
    /// element's WPF <see cref="FrameworkElement.ContextMenu"/> at the mouse.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(TaskbarIcon));

        private readonly Forms.NotifyIcon notifyIcon;
        private bool balloonShown;
        private bool disposed;

        public TaskbarIcon()
        {
            // The host window may stay hidden, so the icon is created here and not on Loaded.
            notifyIcon = new Forms.NotifyIcon { Icon = GetApplicationIcon() };
            notifyIcon.MouseDoubleClick += (s, e) =>
            {
                if (e.Button == Forms.MouseButtons.Left) ExecuteDoubleClickCommand();
            };
            notifyIcon.MouseUp += (s, e) =>
            {
                if (e.Button == Forms.MouseButtons.Right) OpenContextMenu();
            };
            notifyIcon.BalloonTipShown += (s, e) => balloonShown = true;
            notifyIcon.BalloonTipClosed += (s, e) => balloonShown = false;
            notifyIcon.BalloonTipClicked += (s, e) => balloonShown = false;
            notifyIcon.Visible = true;
            Dispatcher.ShutdownStarted += (s, e) => Dispose();
        }

        /// <summary>
        /// Command run when the tray icon is double-clicked with the left button.
        /// </summary>
        public ICommand DoubleClickCommand
        {
            get { return (ICommand)GetValue(DoubleClickCommandProperty); }
            set { SetValue(DoubleClickCommandProperty, value); }
        }

        /// <summary>
        /// Closes the balloon of this icon if one is showing.
        /// </summary>
        public void HideBalloonTip()
        {
            if (disposed || !balloonShown) return;
            // Taking the icon out of the notification area and back removes its balloon.
            notifyIcon.Visible = false;
            notifyIcon.Visible = true;
            balloonShown = false;
        }

        /// <summary>
        /// Removes the icon from the notification area.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }

        private void ExecuteDoubleClickCommand()
        {
            var command = DoubleClickCommand;
            if (command != null && command.CanExecute(null)) command.Execute(null);
        }

        private void OpenContextMenu()
        {
            var menu = ContextMenu;
            if (menu == null) return;
            if (menu.DataContext == null) menu.DataContext = DataContext;
            menu.Placement = PlacementMode.MousePoint;
            menu.PlacementTarget = null;
            menu.IsOpen = true;
            // The menu closes on a click elsewhere only when its window is in the foreground.
            var source = PresentationSource.FromVisual(menu) as HwndSource;
            if (source != null) SetForegroundWindow(source.Handle);
        }

        private static System.Drawing.Icon GetApplicationIcon()
        {
            var assembly = Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                try
                {
                    var icon = System.Drawing.Icon.ExtractAssociatedIcon(assembly.Location);
                    if (icon != null) return icon;
                }
                catch (Exception)
                {
                }
            }
            return System.Drawing.SystemIcons.Application;
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
