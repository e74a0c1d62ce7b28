/*
 * Supervises the planner process from a hidden window. Two loops poll every two seconds, both
 * gated by RestartAppInCaseOfError from controlCenter.settings. One loop starts the planner when
 * neither it nor the updater is running, and turns to the updater after repeated misses. The other
 * kills the planner when its isalive.txt heartbeat is stale. Marker files carry signals: stopMp.mp
 * and stopMp2.mp are written for the planner, and creating stopCC.mp ends this process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using MassPlanner.DTO.Services;
using MassPlanner.DTO.Utils;
using StructureMap;
using MessageBox = System.Windows.MessageBox;

namespace MassPlanner.ControlCenter
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		/// <summary>
		/// Static count of polls whose first check found neither the planner nor the updater; it is
		/// reset only when a poll sees one of them running.
		/// </summary>
		private static int numberOfRetries = 0;
		private static string ProcessName = "MassPlanner";

		/// <summary>
		/// Serialises RunUpdater so that two callers cannot both find no updater and each start
		/// one.
		/// </summary>
		private static object sync = new object();
		/// <summary>
		/// Name used to find, await and kill the planner; RunMassPlanner starts MassPlannerNew.exe,
		/// whose process carries this name.
		/// </summary>
		private string processName= "MassPlannerNew";
	    /// <summary>
	    /// Held in a static field so the watcher stays referenced while the window lives.
	    /// </summary>
	    private static FileSystemWatcher closeWatcher;
	    private RelayCommand _showApplicationCommand;
        public MainWindow()
        {
            // Must run before any callback uses CheckBeginInvokeOnUI, such as the stopCC.mp
            // watcher below.
            DispatcherHelper.Initialize();

            // If no process with the control centre's name exists, this process ends at once,
            // before logging or settings are set up.
            var processes = Process.GetProcessesByName("MassPlannerNew.ControlCenter");
            if (!processes.Any())
            {
                Process.GetCurrentProcess().Kill();
            }

            ObjectFactory.Initialize(x => x.ForSingletonOf<ILogService>().Use<LogService>());
            var logService = IOCProvider.Instance.Get<ILogService>();
            logService.Configure("ControlCenter");
            // Loaded before the polling loops start, because both loops read
            // RestartAppInCaseOfError.
            Settings=LoadSettings();

            DataContext = this;
			this.InitializeComponent();
            // The window starts hidden and appears only through ShowApplication.
            Hide();
            RunMassPlannerIfProcessIsNotPresentThread();
            RunMassPlannerIfProcessIsNotAliveThread();
            // When stopCC.mp is created in the application folder, Kill runs on the UI thread.
            closeWatcher = ConfigureFileWatcher("stopCC.mp", () => DispatcherHelper.CheckBeginInvokeOnUI(() => Kill()));
        }


        /// <summary>
        /// Watches for the creation of one exact file name in the folder from GetFullLocalPath(".")
        /// and runs the action each time.
        /// </summary>
        private static FileSystemWatcher ConfigureFileWatcher(string fileName, Action action)
	    {
            FileSystemWatcher watcher = new System.IO.FileSystemWatcher
	        {
                Path = CampaignServices.GetFullLocalPath("."),
	            NotifyFilter = System.IO.NotifyFilters.FileName,
	            Filter = fileName
	        };
            watcher.Created += (x, y) => action();
	        watcher.EnableRaisingEvents = true;
	        return watcher;
	    }

	    public RelayCommand ShowApplicationCommand
	    {
            // Created on first access and reused afterwards.
            get { return _showApplicationCommand ?? (_showApplicationCommand = new RelayCommand(ShowApplication)); }
	    }

        public void ShowApplication(object sender, System.Windows.RoutedEventArgs e)
		{
            ShowApplication();
		}

		public void ExitApp(object sender, System.Windows.RoutedEventArgs e)
		{
			// Any old marker is deleted first, so the write always creates the file anew.
			var stopFileName = CampaignServices.GetFullLocalPath("stopMp.mp");
			if (File.Exists(stopFileName))
			{
				File.Delete(stopFileName);
			}
			File.WriteAllText(stopFileName, "STOP");
            Kill();
		}

		void Button_Restart(object sender, System.Windows.RoutedEventArgs e)
		{
			var stopFileName = CampaignServices.GetFullLocalPath("stopMp2.mp");
			if (File.Exists(stopFileName))
			{
				File.Delete(stopFileName);
			}
			File.WriteAllText(stopFileName, "STOP");
            // Polls about once a second for the planner to exit; on the tenth poll, roughly ten
            // seconds in, the processes still listed are killed; then a new instance starts.
            CampaignServices.ExecuteAsync(() =>
            {
                int i = 0;
                while (true)
                {
                    i++;
                    var processes = Process.GetProcessesByName(processName);
                    if (!processes.Any()) break;
                    System.Threading.Thread.Sleep(1000);
                    if (i == 10)
                    {
                        foreach (var p in processes)
                        {
                            p.Kill();
                        }
                        break;
                    }
                }
                RunMassPlanner();
            });
            CampaignServices.MessageBoxDisplay("MassPlanner will be restared shortly");
		}

        public void ShowApplication()
        {
            Show();
            Activate();
            notifyIconCtrl.HideBalloonTip();
        }

        private void RunMassPlannerIfProcessIsNotPresentThread()
        {
            // Endless two-second loop; each exception is logged so that one failed poll does not
            // end the loop.
            CampaignServices.ExecuteAsync(() =>
            {
                while (true)
                {
                    try
                    {
                        RunMassPlannerIfProcessIsNotPresent();
                    }

                    catch (System.Exception e)
                    {
                        CampaignServices.LogException(e, "RunProcessing");
                    }
                    System.Threading.Thread.Sleep(2000);
                }
            });
        }

        private void RunMassPlannerIfProcessIsNotAliveThread()
        {
            // Same endless two-second pattern, here for the heartbeat check.
            CampaignServices.ExecuteAsync(() =>
            {
                while (true)
                {
                    try
                    {
                        RunMassPlannerIfProcessIsNotAlive();
                    }

                    catch (System.Exception e)
                    {
                        CampaignServices.LogException(e, "RunMassPlannerIfProcessIsNotAlive");
                    }
                    System.Threading.Thread.Sleep(2000);
                }
            });
        }


        private void RunMassPlannerIfProcessIsNotAlive()
        {
            if (!Settings.RestartAppInCaseOfError) return;
            // The planner must be seen twice, thirty seconds apart, before its heartbeat is
            // judged, so a process that exits in between is left alone.
            if (!MassPlannerProcessIsPresent()) return;

            System.Threading.Thread.Sleep(30 * 1000);
            if (!MassPlannerProcessIsPresent()) return;
            if (MassPlannerProcessIsNotAlive())
            {
                // After the kill, the other loop sees no planner and starts a new one.
                KillMassPlanner();
            }
        }

        private void KillMassPlanner()
        {
            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
            {
                try
                {
                    // Kill failures, for example from a process that has already exited, are
                    // ignored so that the remaining processes are still tried.
                    process.Kill();
                }
                catch (Exception)
                {
                }
            }

        }

        private bool MassPlannerProcessIsNotAlive()
        {
            // Relative path, resolved against the working directory. A missing file counts as
            // dead; a file last written 75 s ago gives 75 > 60, also dead.
            var fileName = "isalive.txt";
            if (!File.Exists(fileName)) return true;
            var totalSeconds = DateTime.UtcNow.Subtract(File.GetLastWriteTimeUtc(fileName)).TotalSeconds;

            return totalSeconds > 60;
        }

        private bool MassPlannerProcessIsPresent()
        {
            return Process.GetProcessesByName(processName).Any();
        }

        private void RunMassPlannerIfProcessIsNotPresent()
		{
			if (!Settings.RestartAppInCaseOfError) return;
			// After four polls in a row find nothing, the counter is 4. Every later poll then only
			// tries the updater, because this early return skips the reset below.
			if (numberOfRetries > 3)
			{
                RunUpdater();
			    return;
			}

            // The counter rises whenever the first check misses. The second check three seconds
            // later avoids a second launch when a process has just started.
            if (NoMassPlannerProcessPresent())
            {
                numberOfRetries++;
                System.Threading.Thread.Sleep(3000);

                if (NoMassPlannerProcessPresent())
                {
                    RunMassPlanner();
                }
            }
            else
            {
                numberOfRetries = 0;
            }
		}

        private static void RunMassPlanner()
		{
			// Started by full path under the application folder.
			var p = new Process {StartInfo = {FileName = CampaignServices.GetFullLocalPath("MassPlannerNew.exe")}};
			p.Start();
		}

        private void Kill()
        {
            // The tray icon is disposed first so that it is removed before the process ends.
            notifyIconCtrl.Dispose();
            Process.GetCurrentProcess().Kill();
        }

	    private bool NoMassPlannerProcessPresent()
		{
			var massPlannerProcesses = Process.GetProcessesByName(processName);
			// A running updater also counts as present, so the planner is not started while an
			// update runs.
			var updaterProcesses = Process.GetProcessesByName("MassPlannerNew.Updater");
			return !massPlannerProcesses.Any() && !updaterProcesses.Any();
		}

		/// <summary>
		/// Closing only hides the window; the cancel keeps it alive, so the process ends only
		/// through Kill.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			Hide();
			e.Cancel = true;
			base.OnClosing(e);
		}

        public MassPlanner.ControlCenter.Settings Settings { get; set; }

        public MassPlanner.ControlCenter.Settings LoadSettings()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(Settings));
                // A missing file gives defaults, with restart enabled. Read or parse errors are
                // logged and also fall back to defaults.
                if (!File.Exists("controlCenter.settings")) return new Settings();
                using (var stream = File.OpenRead("controlCenter.settings"))
                {
                    return serializer.Deserialize(stream) as Settings;
                }
            }
            catch (Exception e)
            {
                CampaignServices.LogException(e, "SaveSettings");
            }
            return new Settings();
        }

        public void SaveSettings()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(Settings));
                // File.Create overwrites any existing file.
                using (var stream = File.Create("controlCenter.settings"))
                {
                    serializer.Serialize(stream, Settings);
                }
            }
            catch (Exception e)
            {
                CampaignServices.LogException(e, "SaveSettings");
            }
        }

		void OpenLogs(object sender, System.Windows.RoutedEventArgs e)
		{
            const string logsDirName = "Logs";
		    var fullLocalPath = CampaignServices.GetFullLocalPath(logsDirName);
            // Creates the folder first so the shell has something to open before any log exists.
            Directory.CreateDirectory(fullLocalPath);
            Process.Start(new ProcessStartInfo
            {
                FileName = fullLocalPath,
                UseShellExecute = true, // <== fundamental
                Verb = "open" // <== fundamental
            });
        }
		void OpenErrorImages(object sender, System.Windows.RoutedEventArgs e)
		{
            const string imagesDirName = "errorImages/";
            var fullLocalPath = CampaignServices.GetFullLocalPath(imagesDirName);
            Directory.CreateDirectory(fullLocalPath);
            Process.Start(new ProcessStartInfo
            {
                FileName = fullLocalPath,
                UseShellExecute = true, // <== fundamental
                Verb = "open" // <== fundamental
            });
		}

		private void cbRestart_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			// An unset IsChecked maps to false. The value is saved at once, and the loops pick it
			// up on their next pass.
			Settings.RestartAppInCaseOfError = ((System.Windows.Controls.CheckBox)sender).IsChecked == true;
			SaveSettings();
		}

		void UpdateApp(object sender, System.Windows.RoutedEventArgs e)
		{
            RunUpdater();
		}

	    private static void RunUpdater()
	    {
	        lock (sync)
	        {
	            // Returns without action if an updater is already running; otherwise the updater
	            // is launched by a relative file name.
	            var processes = Process.GetProcessesByName("MassPlannerNew.Updater");
	            if (processes.Any())
	            {
	                return;
	            }
	            var p = new Process {StartInfo = {FileName = "MassPlannerNew.Updater.exe"}};
	            p.Start();
	        }
	    }
	}
}
