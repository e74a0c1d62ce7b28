/*
 * The main window: a title bar with the window commands, the left menu, the login strip,
 * breadcrumbs, the container the Navigation puts the screens in, a busy indicator that can cancel
 * the operation it covers, and the status line. Its DataContext is the shared TopViewModel. It
 * starts the auto-login loop and opens the dashboard once, when it is first loaded. Closing the
 * window from its close button hides it to the tray; the application ends through Exit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MassPlanner.DTO.Services;
using MassPlanner.Service;
using MassPlanner.Service.PostExtractors;
using MassPlanner.ViewModel;

namespace MassPlanner.View
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One adorner per open popup, so nested popups each remove their own.
        /// </summary>
        private readonly Stack<Adorner> loadingAdorners = new Stack<Adorner>();
        private bool firstLoadDone;

        /// <summary>
        /// The window created last; null until Program creates it.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        public MainWindow()
        {
            Instance = this;
            TopViewModel = IOCProvider.Instance.Get<TopViewModel>();
            DataContext = TopViewModel;
            InitializeComponent();
            passwordBox.Password = TopViewModel.Profile.Password ?? string.Empty;
        }

        public TopViewModel TopViewModel { get; set; }

        /// <summary>
        /// The operation the busy indicator stands for; its Cancel button cancels it.
        /// </summary>
        public ICancelableAsyncOperation CancelableAsyncOperation { get; set; }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (firstLoadDone) return;
            firstLoadDone = true;
            TopViewModel.OpenDashboardWindow();
            TopViewModel.InitAutoLogin();
        }

        /// <summary>
        /// The close button (and CloseCommand) hide the window to the tray; the tray's Show brings
        /// it back and its Exit ends the application.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            Hide();
            if (TopViewModel.Profile.ShowSysTrayTooltip)
            {
                IOCProvider.Instance.Get<SystrayIconService>().ShowBalloon();
            }
        }

        /// <summary>
        /// Shows, restores and activates the window. Called from file watcher and tray threads, so
        /// the work is posted to the window's dispatcher.
        /// </summary>
        public void ForceMaximize()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Show();
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();
            }));
        }

        public void ToggleMaximizeApplication()
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        public void StartBusyIndicator()
        {
            busyIndicator.IsBusy = true;
        }

        public void StopBusyIndicator()
        {
            busyIndicator.IsBusy = false;
        }

        /// <summary>
        /// A cancelled operation ends without calling back, so the indicator is stopped here.
        /// </summary>
        private void CancelBusy_OnClick(object sender, RoutedEventArgs e)
        {
            var operation = CancelableAsyncOperation;
            if (operation != null)
            {
                operation.Cancel();
            }
            CancelableAsyncOperation = null;
            StopBusyIndicator();
        }

        /// <summary>
        /// Dims the window while a popup is open over it.
        /// </summary>
        public void AttachLoadingAdorner()
        {
            var root = (UIElement)Content;
            var layer = AdornerLayer.GetAdornerLayer(root);
            if (layer == null) return;
            var adorner = new LoadingAdorner(root);
            layer.Add(adorner);
            loadingAdorners.Push(adorner);
        }

        public void RemoveAdorner()
        {
            if (loadingAdorners.Count == 0) return;
            var adorner = loadingAdorners.Pop();
            var layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
            if (layer != null) layer.Remove(adorner);
        }

        private void TitleBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                ToggleMaximizeApplication();
            }
            else
            {
                DragMove();
            }
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            TopViewModel.Profile.Password = passwordBox.Password;
        }

        private class LoadingAdorner : Adorner
        {
            private static readonly Brush DimBrush = new SolidColorBrush(Color.FromArgb(0x66, 0x00, 0x00, 0x00));

            public LoadingAdorner(UIElement adornedElement)
                : base(adornedElement)
            {
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                drawingContext.DrawRectangle(DimBrush, null, new Rect(AdornedElement.RenderSize));
            }
        }
    }
}
