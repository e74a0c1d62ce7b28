/*
 * Owns the single tray NotifyIcon. Initialize creates and shows it once, Close disposes it, and
 * ShowBalloon requires Initialize to have run first.
 */
using System.Windows.Forms;
using System.Drawing;
using MassPlanner.DTO.Services;
using MassPlanner.Properties;

namespace MassPlanner.Service
{
    public class SystrayIconService
    {
        public NotifyIcon NotifyIcon
        {
            get
            {
                return notifyIcon;
            }
        }
        NotifyIcon notifyIcon;
        public void Initialize()
        {
            if (NotifyIcon != null) return;
            notifyIcon = new NotifyIcon();

            NotifyIcon.BalloonTipText = Localizations.Systray_Info;
            NotifyIcon.BalloonTipTitle = Localizations.Name;
            NotifyIcon.Text = Localizations.Name;
            // The icon file is opened by a relative path, so it resolves against the current
            // directory.
            NotifyIcon.Icon = new Icon("massplanner icon 64.ico");


            NotifyIcon.Visible = true;
        }

        public void Close()
        {
            if (NotifyIcon == null) return;
            notifyIcon.Dispose();
            // Clearing the field lets a later Initialize call create a fresh icon.
            notifyIcon = null;
        }

        public void ShowBalloon()
        {
            notifyIcon.ShowBalloonTip(2000);
        }
    }
    }
