/*
 * Modal window that hosts one view for the Navigation. The code closes it after setting IsClosing;
 * when the user closes it from the title bar, IsClosing is still false, so the hosted view's
 * IClose.Close runs first (to cancel what the popup started). On close the view is released, so a
 * cached view can be hosted again by a new container.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace MassPlanner.View
{
    public partial class PopupContainer : Window
    {
        public PopupContainer(object content)
        {
            InitializeComponent();
            Content = content;
        }

        /// <summary>
        /// Set before the code closes the popup; still false when the user closes it.
        /// </summary>
        public bool IsClosing { get; set; }

        public void SetTitle(string title)
        {
            Title = title;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (IsClosing) return;
            // Set first, so a Navigation.CloseCurrentPopup reached from the view's Close returns at
            // its guard instead of closing this window again.
            IsClosing = true;
            var closable = Content as Tools.IClose;
            if (closable != null)
            {
                closable.Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Content = null;
        }
    }
}
