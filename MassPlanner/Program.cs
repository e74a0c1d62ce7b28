/*
 * Starts the desktop client in a fixed order. It makes sure only one copy runs, prepares the
 * working directory and the dependency container, and checks for a newer version. It then builds
 * the shared TopViewModel, tray icon, storage and background tasks before entering the WPF message
 * loop. Other processes control a running copy by creating marker files in the application folder,
 * which FileSystemWatchers turn into show, exit and restart actions. Failed self-updates are
 * counted with marker files, so a broken update cannot block every launch. When the message loop
 * ends, it closes the tray icon, saves storage and stops the control center.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using MassPlanner.DTO.Utils;
using MassPlanner.Service;
using MassPlanner.View;
using MassPlanner.ViewModel;
using System.Windows.Threading;
using MassPlanner.Properties;
using MassPlanner.DTO.Services;
using MassPlanner.DTO.Services.Interfaces;
using MassPlanner.DTO.Facebook;

namespace MassPlanner
{
    static class Program
    {
        /// <summary>
        /// The watchers are kept in static fields so they stay referenced for the whole process
        /// lifetime; each one watches a single marker file name.
        /// </summary>
        private static FileSystemWatcher maximizeWatcher;
        private static FileSystemWatcher closeWatcher;
        private static FileSystemWatcher restartWatcher;

        /// <summary>
        /// Set once in Main from the container singleton. AssureRunOnStartupSync reads the profile
        /// through it, so it must be assigned before that call.
        /// </summary>
        public static TopViewModel TopViewModel { get; set; }
        [STAThread]
        static int Main(string[] args)
        {
            // Runs first so a second copy hands off to the running one and ends before it touches
            // storage or the container.
            AssureOnlyOneInstance();

            LocalServices.KillExistingControlCenter();

            // Must precede UpdateToLatestVersion, because it copies IsDevModeActive into
            // ClientConstants.IsDevMode, which the update check reads.
            InitSystem();

            // Every IOCProvider lookup below, including the updater service, depends on these
            // registrations.
            ConfigDI();

            // The process can end here: both an unreachable server and a started update end with
            // LocalServices.FastQuit.
            UpdateToLatestVersion();

            var topViewModel = IOCProvider.Instance.Get<TopViewModel>();

            TopViewModel = topViewModel;

            var systrayIconService = IOCProvider.Instance.Get<SystrayIconService>();
            int workerThreads, completionPortThreads;
            ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);
            // Replaces the minimum of 100 set in InitSystem, so the effective worker-thread
            // minimum is 50; the I/O completion minimum is left as it was read.
            ThreadPool.SetMinThreads(50, completionPortThreads);

            topViewModel.InitialiseStorage();

            CleanLogsAndImages();

           

            // In dev mode the runtime script is read from Resources/full.js in the application
            // folder, and the server communication started further down is skipped.
            if (IsDevModeActive)
            {
                topViewModel.Runtime.UniqueFile = File.ReadAllText(CampaignServices.GetFullLocalPath("Resources/full.js"));
           
                topViewModel.Runtime.UpdateModuleStatus();
            }



            topViewModel.InitialiseLongRunningAsyncTasks();

            // The old Control Center was told to stop above and the heartbeat now runs, so a new
            // watchdog can start.
            StartControlCenter();

            topViewModel.SynchronizeLoadedStorage();

            InitSystrayIconService(systrayIconService);

            SetCurrentCulture();

            topViewModel.AddStartupStatusItems();

            // The App constructor sets Application.Current, so it must run before the dispatcher
            // handler is attached on the next line.
            var application = new App();
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // The watchers start before the main window exists, which is why the maximize action
            // checks MainWindow.Instance for null.
            ConfigureFileWatchers();

            var clientServerServiceServer = IOCProvider.Instance.Get<ClientServerService>();

            if (IsDevModeActive == false)
            {
                clientServerServiceServer.InitServerCommunication();
            }

            AssureRunOnStartupSync();

            OptimizeWpfPerformance();

            application.MainWindow = new MainWindow();



            // Start your app's message loop
            application.Run(application.MainWindow);

            // Reached only after the message loop returns, once the application has shut down.
            systrayIconService.Close();

            topViewModel.ModelStorage.Save(true);

            LocalServices.KillExistingControlCenter();

            return 0;
        }
       
        /// <summary>
        /// Lowers the default frame rate of every WPF Timeline to 10 frames per second, which
        /// reduces CPU use by animations that do not set their own rate.
        /// </summary>
        private static void OptimizeWpfPerformance()
        {
            System.Windows.Media.Animation.Timeline.DesiredFrameRateProperty.OverrideMetadata(
                typeof(System.Windows.Media.Animation.Timeline),
                new System.Windows.FrameworkPropertyMetadata { DefaultValue = 10 }
                );
        }

        /// <summary>
        /// The attributes let this handler receive corrupted-state exceptions such as access
        /// violations, which .NET 4.0 otherwise does not pass to managed handlers. It only logs;
        /// the runtime still terminates the process after an unhandled exception.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;

            if (ex != null)
            {
                CampaignServices.LogException(ex, "CurrentDomain_UnhandledException");
            }
            else
            {

                CampaignServices.LogMessage("CurrentDomain_UnhandledException  "+e.ExceptionObject??e.ExceptionObject.ToString());
            }
        }

        /// <summary>
        /// Launches the control-center executable from the application folder; a launch failure is
        /// logged and not rethrown.
        /// </summary>
        private static void StartControlCenter()
        {
            try
            {
                new Process
                {
                    StartInfo = { FileName = CampaignServices.GetFullLocalPath("MassPlannerNew.ControlCenter.exe") }
                }.Start();
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "CheckControlCenter");
            }
        }



        /// <summary>
        /// Read by InitSystem and Main to choose between the local script file and server
        /// communication.
        /// </summary>
        public static bool IsDevModeActive = false;

        static Version GetCurrentVersion()
        {
            return AssemblyExtensions.GetEntryAssemblyVersion();
        }

        public static IUpdaterService UpdaterService => IOCProvider.Instance.Get<IUpdaterService>();

        /// <summary>
        /// Returns null when the updater reports no version. A malformed string makes the Version
        /// constructor throw, which UpdateToLatestVersion handles the same way as an unreachable
        /// server.
        /// </summary>
        static Version GetLatestVersion()
        {
            var latestVersionString = UpdaterService.GetLatestVersion();



            return string.IsNullOrEmpty(latestVersionString)
                ? null
                : new Version(latestVersionString);
        }
        /// <summary>
        /// Serialises the two Update calls that UpdateToLatestVersion can start, one on a worker
        /// thread and one on the main thread.
        /// </summary>
        static object updateSync = new object();


        /// <summary>
        /// Each launch that finds a newer version writes one failedUpdateFile marker before
        /// updating. A started update quits the process, so the markers remain until a launch
        /// reaches DeleteFailedAttemptsFiles. Example: two earlier launches tried and left two
        /// markers; the third writes a third, counts 3, skips the update and clears all markers, so
        /// the fourth launch tries again.
        /// </summary>
        static void UpdateToLatestVersion()
        {
            if (ClientConstants.IsDevMode) return;

            Version latestVersion = null;
            try
            {
                latestVersion = GetLatestVersion();
            }
            catch (Exception)
            {
                CampaignServices.MessageBoxDisplay(Localizations.Error_CannotContactServer);
                LocalServices.FastQuit();
            }

            DeleteTemporaryFiles();
            var currentVersion = GetCurrentVersion();

            var isUpdateNeeded = latestVersion != null && currentVersion < latestVersion && latestVersion.Major > 1;

            if (isUpdateNeeded)
            {
                AddFailedUpdateAttempt();
                var failedAttempts = GetNoFailedAttempts();
                if (failedAttempts <= 2)
                {
                    // The background call starts the update 1.5 seconds later even if the user has
                    // not closed the message box. The main-thread call after the box also runs,
                    // and the lock lets only one proceed at a time.
                    CampaignServices.ExecuteAsync(() =>
                    {
                        Thread.Sleep(1500);

                        Update();
                    });
                    CampaignServices.MessageBoxDisplay(string.Format(Localizations.StatusInfo_MassPlannerUpdate, latestVersion));

                    Update();
                }

            }

            DeleteFailedAttemptsFiles();
        }

        /// <summary>
        /// Both the success path and the error path end with LocalServices.FastQuit.
        /// </summary>
        static void Update()
        {
            try
            {
                lock (updateSync)
                {
                    DeleteTemporaryFiles();

                    UpdaterService.UpdateToLatestVersion();

                    LocalServices.FastQuit();
                }
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "Update");
                LocalServices.FastQuit();
            }
        }

        static void DeleteFailedAttemptsFiles()
        {
            foreach (var file in Directory.GetFiles(CampaignServices.GetFullLocalPath("."), "failedUpdateFile*"))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The count is the number of markers left by earlier launches plus the one just written.
        /// </summary>
        static int GetNoFailedAttempts()
        {
            return Directory.GetFiles(".", "failedUpdateFile*").Length;
        }

        static void AddFailedUpdateAttempt()
        {
            // A random suffix from 0 to 9999 gives each attempt its own file name. A repeated
            // number overwrites an existing marker and so is counted once.
            var path = CampaignServices.GetFullLocalPath("failedUpdateFile" + rnd.Next(10000));
            File.WriteAllText(path, "FAILED");
        }

        /// <summary>
        /// Removes files in the application folder ending in .tmp or .PendingOverwrite, compared
        /// case-insensitively. Any error is logged and startup continues.
        /// </summary>
        static void DeleteTemporaryFiles()
        {
            try
            {
                var temporaryFiles =
                   Directory.EnumerateFiles(CampaignServices.GetFullLocalPath("."), "*.*", SearchOption.TopDirectoryOnly).Where(
                       s => s.EndsWith(".tmp", StringComparison.InvariantCultureIgnoreCase) ||
                            s.EndsWith(".PendingOverwrite", StringComparison.InvariantCultureIgnoreCase));

                foreach (var fileName in temporaryFiles)
                {
                    // Existence is checked again because the enumeration is lazy, and a file can
                    // disappear before it is reached.
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "DeleteTemporaryFiles");
            }
        }

        static Random rnd = new Random();




        /// <summary>
        /// Needs the container to be configured. It creates the notify icon and attaches a two-item
        /// context menu.
        /// </summary>
        private static void InitSystrayIconService(SystrayIconService systrayIconService)
        {
            systrayIconService.Initialize();
            // This handler runs on every mouse click of any button, including the right click that
            // opens the menu.
            systrayIconService.NotifyIcon.MouseClick += NotifyIcon_MouseClick;

            System.Windows.Forms.ContextMenu contextMenu = new System.Windows.Forms.ContextMenu();
            System.Windows.Forms.MenuItem showMenuItem = new System.Windows.Forms.MenuItem();
            System.Windows.Forms.MenuItem exitMenuItem = new System.Windows.Forms.MenuItem();
            contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { showMenuItem, exitMenuItem });
            showMenuItem.Index = 0;
            showMenuItem.Text = Localizations.Systray_Show;
            showMenuItem.Click += (x, y) => MainWindow.Instance.ForceMaximize();
            exitMenuItem.Index = 1;

            exitMenuItem.Text = Localizations.Systray_Exit;
            // Exit saves and quits with the argument false, the same path the stopMp.mp marker
            // uses.
            exitMenuItem.Click += (x, y) => LocalServices.SaveAndExit(false);
            systrayIconService.NotifyIcon.ContextMenu = contextMenu;

        }


        private static void NotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (MainWindow.Instance == null) return;

            MainWindow.Instance.ForceMaximize();
        }

        /// <summary>
        /// Other processes control this one by creating these exact file names in the application
        /// folder: _goVisible_ shows the window, stopMp.mp saves and exits, and stopMp2.mp
        /// restarts.
        /// </summary>
        private static void ConfigureFileWatchers()
        {
            maximizeWatcher = ConfigureFileWatcher("_goVisible_", () =>
            {
                if (MainWindow.Instance != null)
                {
                    MainWindow.Instance.ForceMaximize();
                }
            });



            closeWatcher = ConfigureFileWatcher("stopMp.mp", () => LocalServices.SaveAndExit(false));
            restartWatcher = ConfigureFileWatcher("stopMp2.mp", () => LocalServices.RestartApp());
        }

        /// <summary>
        /// Only file-name changes are watched and the filter is an exact name, so only the creation
        /// of that file triggers the action; rewriting an existing file raises no Created event.
        /// The action runs on a FileSystemWatcher worker thread, not on the UI thread.
        /// </summary>
        static FileSystemWatcher ConfigureFileWatcher(string fileName, Action action)
        {
            var watcher = new FileSystemWatcher
            {
                Path = CampaignServices.GetFullLocalPath("."),
                NotifyFilter = NotifyFilters.FileName,
                Filter = fileName

            };

            watcher.Created += (x, y) => action();
            watcher.EnableRaisingEvents = true;
            return watcher;
        }
        /// <summary>
        /// The mutex decides which copy is first. A later copy signals the first one through the
        /// _goVisible_ marker and kills itself.
        /// </summary>
        static void AssureOnlyOneInstance()
        {
            var isFirstInstance = CampaignServices.TryAcquireUniqueInstanceMutex(2.ToString());

            if (!isFirstInstance)
            {
                try
                {
                    var ipcMaximizeFileName = CampaignServices.GetFullLocalPath("_goVisible_");
                    if (File.Exists(ipcMaximizeFileName))
                    {
                        // Deleting first makes the following write a new creation, which is the
                        // event the running copy's watcher reacts to.
                        File.Delete(ipcMaximizeFileName);
                    }
                    File.WriteAllText(ipcMaximizeFileName, "NA");
                }
                catch (Exception)
                {
                }
                // Signalling is best effort: the second copy is killed whether or not the file
                // could be written.
                Process.GetCurrentProcess().Kill();
            }
        }

        private static void SetCurrentCulture()
        {
            var modelStorage = IOCProvider.Instance.Get<ModelStorageService>();
            // Falls back to en-US when the profile has no culture stored.
            var cultureToSet = modelStorage.Profile.CurrentCulture ?? "en-US";
            LocalServices.ChangeCulture(cultureToSet);
        }
        public static void PublisherFinishedSend(ProcessingItem pi, PublisherItem publishingItem)
        {
            if (pi.IsFinalized)
            {
            }
        }
        /// <summary>
        /// Logs the exception but leaves e.Handled false, so WPF still applies its default
        /// unhandled-exception behaviour.
        /// </summary>
        private static void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            CampaignServices.LogException(e.Exception, "Current_DispatcherUnhandledException");
        }

        static void ConfigDI()
        {

            // All services are registered as singletons, so every Get returns the same instance
            // for the whole run.
            IOCProvider.Instance.Register(
                exp =>
                {
                    exp.ForSingletonOf<ILogService>().Use<LogService>();

                    exp.ForSingletonOf<ModelStorageService>().Use<ModelStorageService>();
                    exp.ForSingletonOf<SystrayIconService>().Use<SystrayIconService>();


                    exp.ForSingletonOf<BrowserProxyService>().Use<BrowserProxyService>();
                    exp.ForSingletonOf<AppRuntimePoolService>().Use<AppRuntimePoolService>();
                    exp.ForSingletonOf<IFeedReader>().Use<FeedReader>();

                    exp.ForSingletonOf<TopViewModel>().Use<TopViewModel>();
                    exp.ForSingletonOf<IUserService>().Use<UserService>();

                    exp.ForSingletonOf<IUpdaterService>().Use<UpdaterService>();
                    exp.ForSingletonOf<ClientServerService>().Use<ClientServerService>();

                });

            // Resolving here creates the updater singleton early and sets its flag before
            // UpdateToLatestVersion uses it.
            IOCProvider.Instance.Get<IUpdaterService>().IsNewMassPlanner = true;
        }

        /// <summary>
        /// Sets the current directory before anything reads relative paths.
        /// DispatcherHelper.Initialize captures the dispatcher of this STA main thread for later UI
        /// calls.
        /// </summary>
        static void InitSystem()
        {
            CampaignServices.SetCurrentDirectory();
            DispatcherHelper.Initialize();

            ClientConstants.IsDevMode = IsDevModeActive;

            int workerThreads, completionPortThreads;
            ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);
            ThreadPool.SetMinThreads(100, completionPortThreads);
        }

        /// <summary>
        /// On every launch, brings the desktop shortcut and the run-at-startup entry in line with
        /// the profile settings, and always removes the MassPlannerNew desktop shortcut. Errors are
        /// logged so startup continues.
        /// </summary>
        private static void AssureRunOnStartupSync()
        {
            try
            {

                var recreateShortcuts = TopViewModel.Profile.RecreateDesktopShortcuts;

                if (recreateShortcuts)
                {
                    CampaignServices.OverwriteDesktopShortcut("MassPlanner", Assembly.GetEntryAssembly().Location);
                }
                var runAtStartup = TopViewModel.Profile.RunAppAtSystemStartup;


                if (runAtStartup == true)
                {
                    CampaignServices.RunAppAtStartup(false);
                }
                else
                {
                    CampaignServices.DeleteAppFromStartup(false);
                }
                CampaignServices.DeleteDesktopShortcut("MassPlannerNew");
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "AssureRunOnStartupSync");
            }
        }

        /// <summary>
        /// Runs in the background so startup does not wait on deletion. It removes logs older than
        /// 5 days and png files in errorImages older than 10 days.
        /// </summary>
        static void CleanLogsAndImages()
        {
            CampaignServices.ExecuteAsync(() =>
            {
                try
                {
                    DeleteFiles("Logs", "*.log", 5);
                    DeleteFiles("errorImages", "*.png", 10);


                }
                catch (Exception ex)
                {
                    CampaignServices.LogException(ex, "CleanLogsAndImages");
                }
            });
        }

        /// <summary>
        /// The extension argument is a search pattern. Age is measured from the last write time:
        /// with daysOldToDelete 5, a file written 6.2 days ago is deleted and one written exactly 5
        /// days ago is kept. A missing folder is skipped, and a file that cannot be deleted is
        /// logged without stopping the loop.
        /// </summary>
        private static void DeleteFiles(string localFolderName, string extension, int daysOldToDelete)
        {
            var folderPath = CampaignServices.GetFullLocalPath(localFolderName);

            var di = new DirectoryInfo(folderPath);
            if (!di.Exists)
            {
                return;
            }
            var files = di.GetFiles(extension);

            foreach (var fileInfo in files)
            {
                if ((CampaignServices.UtcTime - fileInfo.LastWriteTimeUtc).TotalDays > daysOldToDelete)
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (Exception ex)
                    {
                        CampaignServices.LogException(ex, "DeleteFiles");
                    }
                }
            }
        }
    }
}
