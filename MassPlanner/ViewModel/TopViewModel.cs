/*
 * Drives the application's main window. It routes menu and toolbar commands to Navigation. It
 * keeps a full breadcrumb trail and a last-crumb-only trail in step, and it edits notifications,
 * accounts and destination lists on the shared Profile and ModelStorage. Every account is wrapped
 * in an AccountViewModel held in AccountViewModelList. Browser events, command handlers and
 * background loops all find these wrappers through a locked snapshot, keyed by the account's
 * unique name. InitialiseStorage must build those wrappers before InitialiseLongRunningAsyncTasks
 * starts the save, account, scheduling and feed loops, because the loops only act on accounts
 * already registered. InitAutoLogin adds a separate retry loop around Login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using MassPlanner.Domain;
using MassPlanner.Domain.Base;
using MassPlanner.DTO.Facebook;
using MassPlanner.DTO.Services;
using MassPlanner.DTO.Utils;
using MassPlanner.Properties;
using MassPlanner.Service;
using MassPlanner.View.Tools;

namespace MassPlanner.ViewModel
{
    /// <summary>
    /// Serves as the view model for the main window and as the account sync options and breadcrumb
    /// manager handed to the child view models, which receive this instance in their constructors.
    /// </summary>
    public class TopViewModel : BaseViewModel, IAccountSyncOptions, IBreadCrumbManager
    {
        #region Constructor 

        public DestinationListViewModel DestinationListViewModel { get; set; }
        public CampaignViewModel CampaignViewModel { get; set; }
        public DashboardViewModel DashboardViewModel { get; set; }
        public ContactSupportViewModel ContactSupportViewModel { get; set; }
        /// <summary>
        /// Shared by every child view model and by all Open…Window commands; each command builds
        /// breadcrumbs and tab state here, then asks Navigation to show the page.
        /// </summary>
        public Navigation Navigation { get; set; }
        /// <summary>
        /// Navigation must exist before the child view models, since each of them takes it as a
        /// constructor argument. Profile is read from ModelStorage at this moment and passed by
        /// reference to the campaign and dashboard view models.
        /// </summary>
        public TopViewModel(BrowserProxyService browserManager)
        {
            Navigation = new Navigation(this);
            AccountViewModelList = new ObservableRangeCollection<AccountViewModel>();
            DestinationListViewModel = new DestinationListViewModel(Navigation, this);
            CampaignViewModel = new CampaignViewModel(Navigation, Profile, this);
            DashboardViewModel = new DashboardViewModel(Navigation, Profile, this);
            ContactSupportViewModel = new ContactSupportViewModel(Navigation, Profile);
            // The proxy service must be assigned before subscribing; its two events are routed to
            // the matching AccountViewModel by unique account name.
            BrowserProxyService = browserManager;
            BrowserProxyService.MessageFromEmbeddedBrowser += BrowserProxyService_MessageFromEmbeddedBrowser;
            BrowserProxyService.ConfirmLoggedInBrowser += BrowserProxyService_ConfirmLoggedInBrowser;
            LeftTabs = new TabsViewModel(10, 6);
            
        }

        

        /// <summary>
        /// Runs when the embedded browser reports that an account is logged in; an unknown account
        /// name is ignored rather than treated as an error.
        /// </summary>
        void BrowserProxyService_ConfirmLoggedInBrowser(string accountUniqueName)
        {
            var avm = GetAccountViewModel(accountUniqueName);
            if (avm == null) return;
            avm.ConfirmLoggedInBrowser();

        }
        /// <summary>
        /// Left menu tab state; every Open…Window method passes a string tab id to TabClick so the
        /// highlighted tab matches the page shown.
        /// </summary>
        public TabsViewModel LeftTabs { get; set; }
        /// <summary>
        /// Forwards a processing status reported by an account's embedded browser to that account's
        /// view model; names with no registered account are dropped.
        /// </summary>
        void BrowserProxyService_MessageFromEmbeddedBrowser(string uniqueAccountName, ProcessingItemStatus itemStatus)
        {
            var avm = GetAccountViewModel(uniqueAccountName);
            if (avm == null) return;
            avm.ProcessMessageFromEmbeddedBrowser(itemStatus);

        }

        /// <summary>
        /// Searches a snapshot taken under the list lock, so it can run from background threads
        /// while accounts are added or removed. It returns null when no account has the name, and
        /// the first match if names repeat.
        /// </summary>
        AccountViewModel GetAccountViewModel(String uniqueAccountName)
        {
            return AccountViewModelListCopy.FirstOrDefault(x => x.Account.UniqueName == uniqueAccountName);
        }

        #endregion


        #region navigation

        /// <summary>
        /// Every command below is created on first access and cached in its backing field, so
        /// bindings always get the same RelayCommand instance.
        /// </summary>
        RelayCommand _openAccountsWindowCommand;

        public RelayCommand OpenAccountsWindowCommand
        {
            get
            {
                return _openAccountsWindowCommand ?? (_openAccountsWindowCommand = new RelayCommand(
                                                          OpenAccountsWindow));
            }
        }
        /// <summary>
        /// Every Open…Window method follows this order: clear the trail, add the page's root crumb,
        /// navigate, select the tab, then clear selected campaign, destination list and account so
        /// the new page opens with nothing selected.
        /// </summary>
        void OpenAccountsWindow()
        {

            ResetBreadCrumb();
            AddAccountsListBreadCrumb();
            Navigation.OpenAccountsWindow();
            LeftTabs.TabClick("0");
            ResetSelectedItems();
        }

        RelayCommand _minimizeCommand;
        public RelayCommand MinimizeCommand
        {
            get
            {
                return _minimizeCommand ?? (_minimizeCommand = new RelayCommand(
                                                          Minimize));
            }
        }
        void Minimize()
        {
            Navigation.MinimizeApplication();
        }


        RelayCommand _maximizeCommand;
        public RelayCommand MaximizeCommand
        {
            get
            {
                return _maximizeCommand ?? (_maximizeCommand = new RelayCommand(
                                                          Maximize));
            }
        }
        public void Maximize()
        {
            Navigation.ToggleMaximizeApplication();
        }


        RelayCommand _closeCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(
                                                          Close));
            }
        }
        void Close()
        {
            Navigation.CloseApplication();
        }


        RelayCommand _openMyAccountsWindowCommand;
        public RelayCommand OpenMyAccountsWindowCommand
        {
            get
            {
                return _openMyAccountsWindowCommand ?? (_openMyAccountsWindowCommand = new RelayCommand(
                                                          OpenMyAccountsWindow));
            }
        }
        /// <summary>
        /// Unlike OpenAccountsWindow it does not call Navigation; it only rebuilds the accounts
        /// breadcrumb and selects tab "5", the same tab OpenMyAccountWindow selects.
        /// </summary>
        void OpenMyAccountsWindow()
        {
            ResetBreadCrumb();
            AddAccountsListBreadCrumb();
            LeftTabs.TabClick("5");
            ResetSelectedItems();
        }

        RelayCommand _openToolsWindowCommand;

        public RelayCommand OpenToolsWindowCommand
        {
            get
            {
                return _openToolsWindowCommand ?? (_openToolsWindowCommand = new RelayCommand(
                                                          OpenToolsWindow));
            }
        }

        void OpenToolsWindow()
        {
            ResetBreadCrumb();
            AddToolsListBreadCrumb();
            Navigation.OpenToolsWindow();
            LeftTabs.TabClick("8");
            ResetSelectedItems();
        }

        RelayCommand _loginCommand;
        public RelayCommand LoginCommand
        {
            get
            {
                return _loginCommand ?? (_loginCommand = new RelayCommand(LoginWrapper));
            }
        }

        /// <summary>
        /// Resolved from the IOC container on every access rather than stored in a field, so each
        /// use gets whatever instance the container returns.
        /// </summary>
        public ClientServerService ServerManager
        {
            get
            {
                return MassPlanner.DTO.Services.IOCProvider.Instance.Get<ClientServerService>();
            }
        }

        void LoginWrapper()
        {
            Login();
        }
        /// <summary>
        /// Returns 0 when email or password is blank, without contacting the server. Otherwise it
        /// returns the server's code unchanged: 1 marks the runtime as logged in, -1 reports an
        /// invalid account, and any other value reports that the server could not be reached.
        /// InitAutoLogin calls this same method from its background loop.
        /// </summary>
        int Login()
        {
            if (string.IsNullOrWhiteSpace(Profile.Email) ||
                string.IsNullOrWhiteSpace(Profile.Password))
            {
                Runtime.LoginStatus = Localizations.Login_EnterCredentials;
                return 0;
            }
            else
            {
                // A result of 1 is the only success case; for example a return of 0 or 2 from the
                // server falls through to the cannot-contact-server message below.
                var loginResult = ServerManager.Login(Profile.Email, Profile.Password);
                if (loginResult == 1)
                {
                    Runtime.SetIsLoggedIn();
                }
                else
                {

                    if (loginResult == -1)
                    {
                        Runtime.LoginStatus = Localizations.Error_InvalidAccount;
                    }
                    else
                    {
                        Runtime.LoginStatus = Localizations.Error_CannotContactServer;
                    }
                }
                return loginResult;
            }
        }




        RelayCommand _exitCommand;
        public RelayCommand ExitCommand
        {
            get
            {
                return _exitCommand ?? (_exitCommand = new RelayCommand(Exit));
            }
        }
        /// <summary>
        /// Exit and CloseApp both end in LocalServices.SaveAndExit, so every way out of the menu
        /// saves before exiting.
        /// </summary>
        void Exit()
        {
            LocalServices.SaveAndExit();
        }


        RelayCommand _toggleLeftMenuCommand;
        public RelayCommand ToggleLeftMenuCommand
        {
            get
            {
                return _toggleLeftMenuCommand ?? (_toggleLeftMenuCommand = new RelayCommand(ToggleLeftMenu));
            }
        }

        /// <summary>
        /// Flips a flag stored on the Profile rather than on this view model, so the menu width
        /// lives with the rest of the profile data.
        /// </summary>
        public void ToggleLeftMenu()
        {
            Profile.IsLeftMenuMaximized = !Profile.IsLeftMenuMaximized;
        }

        RelayCommand _openDashboardWindowCommand;
        public RelayCommand OpenDashboardWindowCommand
        {
            get
            {
                return _openDashboardWindowCommand ?? (_openDashboardWindowCommand = new RelayCommand(OpenDashboardWindow));
            }
        }

        public void OpenDashboardWindow()
        {
            ResetBreadCrumb();
            AddDashboardListBreadCrumb();
            Navigation.OpenDashboardWindow();
            LeftTabs.TabClick("6");
            ResetSelectedItems();
        }

        RelayCommand _openSettingsWindowCommand;
        public RelayCommand OpenSettingsWindowCommand
        {
            get
            {
                return _openSettingsWindowCommand ?? (_openSettingsWindowCommand = new RelayCommand(OpenSettingsWindow));
            }
        }
        void OpenSettingsWindow()
        {
            ResetBreadCrumb();
            AddSettingsBreadCrumb();
            Navigation.OpenSettingsWindow();
            LeftTabs.TabClick("1");
            ResetSelectedItems();

        }

        RelayCommand _openMyAccountWindowCommand;
        public RelayCommand OpenMyAccountWindowCommand
        {
            get
            {
                return _openMyAccountWindowCommand ?? (_openMyAccountWindowCommand = new RelayCommand(OpenMyAccountWindow));
            }
        }
        void OpenMyAccountWindow()
        {
            ResetBreadCrumb();
            AddMyAccountBreadCrumb();
            Navigation.OpenMyAccountWindow();
            LeftTabs.TabClick("5");
            ResetSelectedItems();
        }

        RelayCommand _gotoServerAccount;
        public RelayCommand GotoServerAccount
        {
            get
            {
                return _gotoServerAccount ?? (_gotoServerAccount = new RelayCommand(BrowseServerWebsite));
            }
        }
        void BrowseServerWebsite()
        {
            CampaignServices.LogIntoWebSite(ServerManager.CurrentSessionId);
        }

        RelayCommand _CloseAppCommand;
        public RelayCommand CloseAppCommand
        {
            get
            {
                return _CloseAppCommand ?? (_CloseAppCommand = new RelayCommand(CloseApp));
            }
        }

        
        void CloseApp()
        {
            LocalServices.SaveAndExit();
        }

        /// <summary>
        /// Built lazily with five fixed entries on first read. Each Culture value is a standard
        /// culture tag such as "fr-FR", and each CountryName doubles as the flag image file name in
        /// CultureItem.
        /// </summary>
        ObservableRangeCollection<CultureItem> _cultureItems;
        public ObservableRangeCollection<CultureItem> CultureItems
        {
            get
            {
                if (_cultureItems == null)
                {
                    _cultureItems = new ObservableRangeCollection<CultureItem>();
                    _cultureItems.Add(new CultureItem() { CountryName = "English", Culture = "en-US" });
                    _cultureItems.Add(new CultureItem() { CountryName = "French", Culture = "fr-FR" });
                    _cultureItems.Add(new CultureItem() { CountryName = "Polish", Culture = "pl-PL" });
                    _cultureItems.Add(new CultureItem() { CountryName = "Romanian", Culture = "ro-RO" });
                    _cultureItems.Add(new CultureItem() { CountryName = "Brazilian", Culture = "pt-BR" });

                }
                return _cultureItems;
            }
            set
            {
                _cultureItems = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Language choice shown in the culture picker; its flag image is derived from CountryName.
        /// </summary>
        public class CultureItem
        {
            ImageSource imageSource;
            public string CountryName { get; set; }
            public string Culture { get; set; }
            public ImageSource ImageSource
            {
                get
                {
                    if (imageSource == null)
                    {
                        var uriString = @"pack://application:,,,/Resources/Flags/" + CountryName + ".png";
                        var imageUri = new Uri(uriString, UriKind.Absolute);
                        imageSource = new System.Windows.Media.Imaging.BitmapImage(imageUri);
                        // Freezing makes the bitmap read-only, so WPF can share the cached image
                        // across threads; it is created once per CultureItem and reused on later
                        // reads.
                        imageSource.Freeze();
                    }
                    return imageSource;
                }
            }
        }
        

        RelayCommand _RestartAppCommand;
        public RelayCommand RestartAppCommand
        {
            get
            {
                return _RestartAppCommand ?? (_RestartAppCommand = new RelayCommand(RestartApp));
            }
        }
        void RestartApp()
        {
            LocalServices.RestartApp();
        }




        public String LeftMenuTitleVersion
        {
            get
            {
                return String.Format("MASS PLANNER v{0}", Assembly.GetExecutingAssembly().GetName().Version);
            }
        }


        RelayCommand _logoutCommand;
        public RelayCommand LogoutCommand
        {
            get
            {
                return _logoutCommand ?? (_logoutCommand = new RelayCommand(Logout));
            }
        }
        /// <summary>
        /// Clears Autologin before restarting. The InitAutoLogin loop only attempts a sign-in while
        /// that flag is set.
        /// </summary>
        void Logout()
        {
            Profile.Autologin = false;
            LocalServices.RestartApp();
        }

        RelayCommand _openDestinationsWindowCommand;
        public RelayCommand OpenDestinationsWindowCommand
        {
            get
            {
                return _openDestinationsWindowCommand ?? (_openDestinationsWindowCommand = new RelayCommand(
                                                          OpenDestinationsWindow));
            }
        }
        void OpenDestinationsWindow()
        {

            ResetBreadCrumb();
            AddDestinationListBreadCrumb();
            Navigation.OpenDestinationsWindow();
            LeftTabs.TabClick("3");
            ResetSelectedItems();
        }


        RelayCommand _openCampaignsWindowCommand;

        public RelayCommand OpenCampaignsWindowCommand
        {
            get
            {
                return _openCampaignsWindowCommand ?? (_openCampaignsWindowCommand = new RelayCommand(
                                                          OpenCampaignsWindow));
            }
        }
        /// <summary>
        /// Same reset, crumb, navigate, tab and clear-selection sequence as the other Open…Window
        /// methods, targeting the campaign list with tab "2".
        /// </summary>
        void OpenCampaignsWindow()
        {
           
            ResetBreadCrumb();           
            AddCampaignListBreadCrumb();

            Navigation.OpenCampaignsWindow();
            LeftTabs.TabClick("2");
            ResetSelectedItems();
        }



        /// <summary>
        /// Nulls the current campaign, destination list, destination list account wrapper and
        /// account, so a page opened from the menu starts with no item selected.
        /// </summary>
        void ResetSelectedItems()
        {
            CampaignViewModel.CurrentCampaign = null;
            DestinationListViewModel.CurrentDestinationList = null;
            DestinationListViewModel.CurrentDestinationListAccountWrapper = null;
            CurrentAccountViewModel = null;
        }

       /// <summary>
       /// Appends to the full trail but leaves only this crumb in the last-only trail. For example,
       /// OpenEditAccount first resets both trails, then adds the accounts crumb, so both hold
       /// [Accounts]. Calling this with the account name then gives a full trail of [Accounts,
       /// name] and a last-only trail of [name].
       /// </summary>
       public void AddBreadCrumb(BreadCrumb breadCrumb)
        {
            BreadCrumbsList.Add(breadCrumb);
            BreadCrumbsListLastOnly.Clear();
            BreadCrumbsListLastOnly.Add(breadCrumb);
        }

        /// <summary>
        /// Also hides the back button, so any page reached from the menu starts without it until a
        /// detail page sets BackIsVisible again.
        /// </summary>
        public void ResetBreadCrumb()
        {
            BreadCrumbsList.Clear();
            BreadCrumbsListLastOnly.Clear();
            BackIsVisible = false;
        }

        /// <summary>
        /// The Add…BreadCrumb methods append to both trails without clearing the last-only trail.
        /// They are meant to be called right after ResetBreadCrumb, when both trails are empty, so
        /// each trail then holds just this root crumb.
        /// </summary>
        public void AddCampaignListBreadCrumb()
        {
            var breadCrumb = new BreadCrumb(Localizations.Breadcrumbs_Campaign, OpenCampaignsWindowCommand);
            BreadCrumbsList.Add(breadCrumb);
            BreadCrumbsListLastOnly.Add(breadCrumb);
        }

        public void AddDestinationListBreadCrumb()
        {
            var breadCrumb = new BreadCrumb(Localizations.Breadcrumbs_Destination, OpenDestinationsWindowCommand);
            BreadCrumbsList.Add(breadCrumb);
            BreadCrumbsListLastOnly.Add(breadCrumb);
        }

        public void AddAccountsListBreadCrumb()
        {
            var breadCrumb = new BreadCrumb(Localizations.Breadcrumbs_Account, OpenAccountsWindowCommand);
            BreadCrumbsList.Add(breadCrumb);
            BreadCrumbsListLastOnly.Add(breadCrumb);
        }

        public void AddToolsListBreadCrumb()
        {
            var breadCrumb = new BreadCrumb(Localizations.Breadcrumbs_Tools, OpenToolsWindowCommand);
            BreadCrumbsList.Add(breadCrumb);
            BreadCrumbsListLastOnly.Add(breadCrumb);
        }

        public void AddDashboardListBreadCrumb()
        {
            var breadCrumb = new BreadCrumb(Localizations.Breadcrumbs_Dashboard, OpenDashboardWindowCommand);
            BreadCrumbsList.Add(breadCrumb);
            BreadCrumbsListLastOnly.Add(breadCrumb);
        }

        RelayCommand _backCommand;
        public RelayCommand BackCommand
        {
            get
            {
                return _backCommand ?? (_backCommand = new RelayCommand(Back));
            }
        }

        /// <summary>
        /// Set to true by detail pages (account editor, new account, new destination list) and back
        /// to false by ResetBreadCrumb and Back.
        /// </summary>
        bool _backIsVisible = false;
        public bool BackIsVisible
        {
            get
            {
                return _backIsVisible;
            }
            set
            {
                _backIsVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// These three setters fill BackFullText by inserting the target list name into the
        /// localized "return to" pattern, so the back button names the list it leads to.
        /// </summary>
        public void SetCampaignBack()
        {
            BackFullText = string.Format(Localizations.General_ReturnTo, Localizations.General_CampaignList);
        }

        public void SetUserListBack()
        {
            BackFullText = string.Format(Localizations.General_ReturnTo, Localizations.General_UserList);
        }

        public void SetDestListBack()
        {
            BackFullText = string.Format(Localizations.General_ReturnTo, Localizations.General_DestList);
        }

        String backFullText;
        public String BackFullText
        {
            get
            {
                return backFullText;
            }
            set
            {
                backFullText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Re-runs the root crumb's command. That command resets the trail and reopens the list
        /// page, so the back action always returns to the top-level page, never one step up.
        /// </summary>
        void Back()
        {
            GoToFirstBreadCrumb();
            BackIsVisible = false;
        }

        /// <summary>
        /// Does nothing when the trail is empty. Otherwise it executes the first crumb's command
        /// with a null parameter, which suits the parameterless Open…Window commands stored in root
        /// crumbs.
        /// </summary>
        public void GoToFirstBreadCrumb()
        {
            var breadCrumb = BreadCrumbsList.FirstOrDefault();
            if (breadCrumb == null) return;
            breadCrumb.Command.Execute(null);
        }

        public void AddSettingsBreadCrumb()
        {
            var breadCrumb = new BreadCrumb(Localizations.Breadcrumbs_Settings, OpenSettingsWindowCommand);
            BreadCrumbsList.Add(breadCrumb);
            BreadCrumbsListLastOnly.Add(breadCrumb);
        }

        public void AddMyAccountBreadCrumb()
        {
            var breadCrumb = new BreadCrumb(Localizations.Breadcrumbs_MyAccount, OpenMyAccountWindowCommand);
            BreadCrumbsList.Add(breadCrumb);
            BreadCrumbsListLastOnly.Add(breadCrumb);
        }



        RelayCommand<Notification> _deleteNotificationCommand;
        public RelayCommand<Notification> DeleteNotificationCommand
        {
            get
            {
                return _deleteNotificationCommand ?? (_deleteNotificationCommand = new RelayCommand<Notification>(DeleteNotification));
            }
        }

        /// <summary>
        /// Removes the notification through the Profile and then adds a status line; the status
        /// entry is not marked as an error (false).
        /// </summary>
        public void DeleteNotification(Notification notification)
        {
            Profile.DeleteNotification(notification);
            Runtime.AddStatusInfo(Localizations.StatusInfo_DeleteNotification, false);
        }



        RelayCommand<Notification> _expandNotificationCommand;
        public RelayCommand<Notification> ExpandNotificationCommand
        {
            get
            {
                return _expandNotificationCommand ?? (_expandNotificationCommand = new RelayCommand<Notification>(ExpandNotification));
            }
        }
        void ExpandNotification(Notification notification)
        {
            Profile.ExpandNotification(notification);
        }

        RelayCommand<Notification> _collapseNotificationCommand;
        public RelayCommand<Notification> CollapseNotificationCommand
        {
            get
            {
                return _collapseNotificationCommand ?? (_collapseNotificationCommand = new RelayCommand<Notification>(CollapseNotification));
            }
        }
        void CollapseNotification(Notification notification)
        {
            Profile.CollapseNotification(notification);
        }

        RelayCommand _deleteAllNotificationsCommand;
        public RelayCommand DeleteAllNotificationsCommand
        {
            get
            {
                return _deleteAllNotificationsCommand ?? (_deleteAllNotificationsCommand = new RelayCommand(DeleteAllNotifications));
            }
        }
        /// <summary>
        /// Returns early when there are no notifications, so no "deleted" status line appears for
        /// an empty list.
        /// </summary>
        void DeleteAllNotifications()
        {
            if (!Profile.Notifications.Any()) return;
            Profile.DeleteNotifications();
            Runtime.AddStatusInfo(Localizations.StatusInfo_NotificationsDeleted, false);
        }

        RelayCommand<AccountViewModel> _openEditAccountCommand;
        public RelayCommand<AccountViewModel> OpenEditAccountCommand
        {
            get
            {
                return _openEditAccountCommand ?? (_openEditAccountCommand = new RelayCommand<AccountViewModel>(OpenEditAccount));
            }
        }

        /// <summary>
        /// Rebuilds the trail as the accounts root plus a crumb named after the account. That crumb
        /// reuses OpenEditAccountCommand and carries the account view model. The method then shows
        /// the back button, makes this account current and opens the editor page.
        /// </summary>
        public void OpenEditAccount(AccountViewModel accountViewModel)
        {
            ResetBreadCrumb();
            AddAccountsListBreadCrumb();
            AddBreadCrumb(new BreadCrumb(accountViewModel.Account.Name, OpenEditAccountCommand, accountViewModel));
            BackIsVisible = true;
            SetUserListBack();
            CurrentAccountViewModel = accountViewModel;
            Navigation.OpenEditAccountWindow();
        }

        AccountViewModel _currentAccountViewModel;
        public AccountViewModel CurrentAccountViewModel
        {
            get
            {
                return _currentAccountViewModel;
            }
            set
            {
                _currentAccountViewModel = value;
                RaisePropertyChanged();
            }
        }

        RelayCommand _markAllNotificationsAsReadCommand;
        public RelayCommand MarkAllNotificationsAsReadCommand
        {
            get
            {
                return _markAllNotificationsAsReadCommand ?? (_markAllNotificationsAsReadCommand = new RelayCommand(MarkAllNotificationsAsRead));
            }
        }
        void MarkAllNotificationsAsRead()
        {
            // Skips both the update and the status message when nothing is unread.
            if (!Profile.HasUnreadNotifications) return;
            Profile.MarkAllNotificationsAsRead();
            Runtime.AddStatusInfo(Localizations.StatusInfo_NotificationsMarkedAsRead, false);
        }

        RelayCommand<DestinationList> _deleteDestListCommand;
        public RelayCommand<DestinationList> DeleteDestListCommand
        {
            get
            {
                return _deleteDestListCommand ?? (_deleteDestListCommand = new RelayCommand<DestinationList>(DeleteDestList));
            }
        }
        /// <summary>
        /// Refuses to delete a destination list that any campaign still uses, and lists those
        /// campaigns by name. Otherwise it asks for confirmation, removes the list from the
        /// profile, drops each account's wrappers stored under the list's account wrapper Ids, and resyncs every campaign
        /// against the remaining lists.
        /// </summary>
        void DeleteDestList(DestinationList destinationList)
        {
            var campaignsUsed = CampaignViewModel.GetCampaignsInUse(destinationList);
            if (campaignsUsed.Any())
            {
                // Names are joined with commas and no spaces; campaigns "Spring" and "Sale" give
                // "Spring,Sale". Aggregate is only reached when Any() is true, so it never runs on
                // an empty sequence, which would throw.
                Navigation.DisplayErrorMessage(String.Format(Localizations.DestList_CannotDelete, campaignsUsed.Select(x=>x.Name).Aggregate((x,y)=>x+ "," + y)));
            }
            else
            {
                // A cancelled confirmation returns before any data changes.
                if (!Navigation.DisplayConfirmationMessage(Localizations.DestList_ConfirmDelete)) return;
                Profile.DeleteDestinationList(destinationList);

                foreach (var account in ModelStorage.Accounts)
                {
                    foreach (var wrapper in destinationList.WrappedAccounts) account.DeleteDestinationWrappers(wrapper.Id);
                }
                // Runs after the delete so each campaign resyncs against a list copy that no
                // longer contains the removed list.
                foreach (var campaign in Profile.CampaignListCopy)
                {
                    campaign.SynchronizeDestinationLists(Profile.DestinationListCopy);
                }
                Runtime.AddStatusInfo(String.Format(Localizations.StatusInfo_DeleteDestList, destinationList.Name), false);
            }
        }


        public Profile Profile
        {
            get
            {
                return ModelStorage.Profile;
            }
        }

        RelayCommand<AccountViewModel> _openAccountCommand;
        public RelayCommand<AccountViewModel> OpenAccountCommand
        {
            get
            {
                return _openAccountCommand ?? (_openAccountCommand = new RelayCommand<AccountViewModel>(OpenAccount));
            }
        }
        void OpenAccount(AccountViewModel accountViewModel)
        {
            accountViewModel.OpenEmbeddedBrowser();
        }

        RelayCommand<AccountViewModel> _openAccountVisitDefaultSiteCommand;
        public RelayCommand<AccountViewModel> OpenAccountVisitDefaultSiteCommand
        {
            get
            {
                return _openAccountVisitDefaultSiteCommand ?? (_openAccountVisitDefaultSiteCommand = new RelayCommand<AccountViewModel>(OpenAccountVisitDefaultSite));
            }
        }
        void OpenAccountVisitDefaultSite(AccountViewModel accountViewModel)
        {
            accountViewModel.OpenEmbeddedBrowser(true);
        }

        RelayCommand<string> _addUserCommand;
        public RelayCommand<string> AddUserCommand
        {
            get
            {
                return _addUserCommand ?? (_addUserCommand = new RelayCommand<string>(AddUser));
            }
        }
        /// <summary>
        /// The command parameter is the numeric value of a Platform as text; int.Parse throws when
        /// it is not a number. After the per-platform limit check, the account is created in
        /// storage, wrapped, registered with the browser service, added to destination lists, and
        /// opened in the editor.
        /// </summary>
        void AddUser(string userType)
        {
            var typeParsed = (Platform)int.Parse(userType);
            if (!CheckAccountsLimits(typeParsed)) return;

            // The number counts accounts on all platforms. With three accounts the new one is
            // numbered 4. After a deletion the count drops, so a number already in use can be
            // issued again.
            var num = ModelStorage.Accounts.Count + 1;
            var name = String.Format(Localizations.Account_Name, typeParsed, num);
            var acct = ModelStorage.AddAccount(name, typeParsed);
            // Each account gets its own Publisher keyed by its unique name and backed by the
            // shared runtime pool; the account loop later calls Publisher.ExecuteSenderStep on it.
            var accountViewModel = new AccountViewModel(acct, new Publisher(acct.UniqueName, AppRuntimePoolService),
                                                        BrowserProxyService, this, Profile);
            RegisterAccountViewModel(accountViewModel);

            // Account membership of the destination lists is synced first, then the new account's
            // groups and pages are added to every list.
            SynchroniseDestinationListsAccounts();
            SynchroniseDestinationListsForAccount(acct);
            Runtime.AddStatusInfo(String.Format(Localizations.StatusInfo_AddAccount, name), false);
            OpenEditAccount(accountViewModel);
            BackIsVisible = true;
            SetUserListBack();
        }



        /// <summary>
        /// Shows the platform recorded by the last failed CheckAccountsLimits call, so the limit
        /// popup names the platform that hit the limit.
        /// </summary>
        public String ExtracAccountsPlatformText
        {
            get
            {
                return String.Format(Localizations.ExtraModule_Accounts, GetPlatformText(_tempExtraAccountPlatform));
            }
        }

        /// <summary>
        /// Maps a platform to its localized display name; any value without a case yields an empty
        /// string.
        /// </summary>
        string GetPlatformText(Platform platform)
        {
            switch (platform)
            {
                case Platform.Facebook:
                    return Localizations.Platform_Facebook;
                case Platform.GooglePlus:
                    return Localizations.Platform_GooglePlus;
                case Platform.Instagram:
                    return Localizations.Platform_Instagram;
                case Platform.Pinterest:
                    return Localizations.Platform_Pinterest;
                case Platform.Twitter:
                    return Localizations.Platform_Twitter;
                default:
                    return String.Empty;
            }
        }


        /// <summary>
        /// Compares the count of accounts on the given platform with a single limit from the module
        /// status. With a limit of 5 and five Twitter accounts, a sixth Twitter account is refused
        /// while a Facebook one is still allowed. Before showing the popup on refusal, it records
        /// the platform for ExtracAccountsPlatformText.
        /// </summary>
        bool CheckAccountsLimits(Platform platform)
        {
            var accountLimit = Runtime.ModulesStatus.GetAccountLimit();
            var accountCount = AccountViewModelListCopy.Count(x=>x.Account.Platform==platform);
            if (accountCount >= accountLimit)
            {
                _tempExtraAccountPlatform = platform;
                Navigation.DisplayUserLimitPopup();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Written only by CheckAccountsLimits and read only by ExtracAccountsPlatformText.
        /// </summary>
        Platform _tempExtraAccountPlatform;

        RelayCommand _addDestListCommand;
        public RelayCommand AddDestListCommand
        {
            get
            {
                return _addDestListCommand ?? (_addDestListCommand = new RelayCommand(AddDestList));
            }
        }
        /// <summary>
        /// Creates the list, gives it every stored account along with each account's groups and
        /// pages, and then resyncs campaigns so they see the new list. Finally it opens the list in
        /// the destination editor with a back button to the destination list page.
        /// </summary>
        void AddDestList()
        {
            // Numbering is the current list count plus one, so two existing lists produce a new
            // list numbered 3.
            var num = Profile.DestinationListCopy.Count() + 1;
            var name = String.Format(Localizations.DestList_Name, num);
            var destList = Profile.AddNewDestinationList(name);
            // Accounts are synced before groups and pages, so every account is already present in
            // the list when its groups and pages are added.
            destList.SynchronizeAccounts(ModelStorage.Accounts.ToList());
            foreach (var account in ModelStorage.Accounts)
            {
                destList.SynchronizeGroups(account);
                destList.SynchronizePages(account);
            }

            foreach (var campaign in Profile.CampaignListCopy)
            {
                campaign.SynchronizeDestinationLists(Profile.DestinationListCopy);
            }

            DestinationListViewModel.OpenEditDestList(destList);
            BackIsVisible = true;
            SetDestListBack();
            Runtime.AddStatusInfo(String.Format(Localizations.StatusInfo_AddDest, name), false);
        }


        /// <summary>
        /// Alias for the profile's runtime status; login state, status messages and the
        /// CanDoProcessing flag read by the loops all live here.
        /// </summary>
        public RuntimeStatus Runtime
        {
            get
            {
                return Profile.RuntimeStatus;
            }
        }


        RelayCommand<HistoryScheduleItem> _stopScheduleItemCommand;
        public RelayCommand<HistoryScheduleItem> StopScheduleItemCommand
        {
            get
            {
                return _stopScheduleItemCommand ?? (_stopScheduleItemCommand = new RelayCommand<HistoryScheduleItem>(StopScheduleItem));
            }
        }
        /// <summary>
        /// Works on the campaign currently open in CampaignViewModel, so a campaign must be
        /// selected when this command runs.
        /// </summary>
        void StopScheduleItem(HistoryScheduleItem scheduleItem)
        {
            CampaignViewModel.CurrentCampaign.StopScheduleItem(scheduleItem);
        }

        RelayCommand<HistoryScheduleItem> _retryScheduleItemCommand;
        public RelayCommand<HistoryScheduleItem> RetryScheduleItemCommand
        {
            get
            {
                return _retryScheduleItemCommand ?? (_retryScheduleItemCommand = new RelayCommand<HistoryScheduleItem>(RetryScheduleItem));
            }
        }
        void RetryScheduleItem(HistoryScheduleItem scheduleItem)
        {
            CampaignViewModel.CurrentCampaign.RetryScheduleItem(scheduleItem);
        }
                


        RelayCommand<string> _browseCommand;
        public RelayCommand<string> BrowseCommand
        {
            get
            {
                return _browseCommand ?? (_browseCommand = new RelayCommand<string>(Browse));
            }
        }
        
        void Browse(string url)
        {
            CampaignServices.BrowseToUrl(url);
        }

        RelayCommand<HistoryScheduleItem> _browseEmbeddedHistoryItemCommand;
        public RelayCommand<HistoryScheduleItem> BrowseEmbeddedHistoryItemCommand
        {
            get
            {
                return _browseEmbeddedHistoryItemCommand ?? (_browseEmbeddedHistoryItemCommand = new RelayCommand<HistoryScheduleItem>(BrowseEmbeddedHistoryItem));
            }
        }
        
        /// <summary>
        /// Items without a link are skipped, as are items whose account is no longer registered.
        /// Otherwise the embedded browser of the item's account opens it.
        /// </summary>
        void BrowseEmbeddedHistoryItem(HistoryScheduleItem item)
        {
            if (item.Link == null) return;
            GetAccountViewModel(item.AccountUniqueName)?.BrowseEmbeddedHistoryItem(item);
        }

        RelayCommand<string> _browseEmbeddedCommand;
        public RelayCommand<string> BrowseEmbeddedCommand
        {
            get
            {
                return _browseEmbeddedCommand ?? (_browseEmbeddedCommand = new RelayCommand<string>(BrowseEmbedded));
            }
        }

        void BrowseEmbedded(string url)
        {
            CampaignServices.BrowseToUrl(url);
        }



        RelayCommand<string> _copyClipboardCommand;
        public RelayCommand<string> CopyClipboardCommand
        {
            get
            {
                return _copyClipboardCommand ?? (_copyClipboardCommand = new RelayCommand<string>(CopyClipboard));
            }
        }
        void CopyClipboard(string text)
        {
            CampaignServices.SetClipboardText(text);
        }

        RelayCommand<Post> _deleteEditPostCommand;
        public RelayCommand<Post> DeleteEditPostCommand
        {
            get
            {
                return _deleteEditPostCommand ?? (_deleteEditPostCommand = new RelayCommand<Post>(DeleteEditPost));
            }
        }
        void DeleteEditPost(Post post)
        {
            CampaignViewModel.DeleteEditPost(post);
        }

        RelayCommand<Post> _copySourceUrlEditPostCommand;
        public RelayCommand<Post> CopySourceUrlEditPostCommand
        {
            get
            {
                return _copySourceUrlEditPostCommand ?? (_copySourceUrlEditPostCommand = new RelayCommand<Post>(CopySourceUrlEditPost));
            }
        }
        void CopySourceUrlEditPost(Post post)
        {
            CampaignViewModel.CopySourceUrlEditPost(post);
        }

        RelayCommand<Post> _copyTextEditPostCommand;
        public RelayCommand<Post> CopyTextEditPostCommand
        {
            get
            {
                return _copyTextEditPostCommand ?? (_copyTextEditPostCommand = new RelayCommand<Post>(CopyTextEditPost));
            }
        }
        void CopyTextEditPost(Post post)
        {
            CampaignViewModel.CopyTextEditPost(post);
        }

        /// <summary>
        /// Adds the account's groups and then its pages to every destination list through
        /// UpdatedGroups and UpdatedPages.
        /// </summary>
        void SynchroniseDestinationListsForAccount(Account account)
        {
            UpdatedGroups(account);
            UpdatedPages(account);
        }

        /// <summary>
        /// Passes the full stored account list so each destination list's membership matches the
        /// current accounts.
        /// </summary>
        void SynchroniseDestinationListsAccounts()
        {
            Profile.SynchroniseDestinationLists(ModelStorage.Accounts.ToList());
        }


        RelayCommand<AccountViewModel> _deleteAccountCommand;
        public RelayCommand<AccountViewModel> DeleteAccountCommand
        {
            get
            {
                return _deleteAccountCommand ?? (_deleteAccountCommand = new RelayCommand<AccountViewModel>(DeleteAccount));
            }
        }
        /// <summary>
        /// Deletion and its confirmation prompt happen in DeleteAccountViewModel; this method then
        /// adds the status line naming the account, once it was deleted.
        /// </summary>
        void DeleteAccount(AccountViewModel accountViewModel)
        {
            if (!DeleteAccountViewModel(accountViewModel)) return;
            Runtime.AddStatusInfo(String.Format(Localizations.StatusInfo_DeleteAccount, accountViewModel.Account.Name),false);
        }



        RelayCommand<AccountViewModel> _forceSyncAccountCommand;
        public RelayCommand<AccountViewModel> ForceSyncAccountCommand
        {
            get
            {
                return _forceSyncAccountCommand ?? (_forceSyncAccountCommand = new RelayCommand<AccountViewModel>(ForceSyncAccount));
            }
        }
        /// <summary>
        /// The status line is added before the sync is started on the account view model.
        /// </summary>
        void ForceSyncAccount(AccountViewModel accountViewModel)
        {

            Runtime.AddStatusInfo(String.Format(Localizations.StatusInfo_SyncAccount, accountViewModel.Account.Name), false);
            accountViewModel.ForceSyncAccount();
        }




        RelayCommand<AccountViewModel> _verifyAccountCommand;
        public RelayCommand<AccountViewModel> VerifyAccountCommand
        {
            get
            {
                return _verifyAccountCommand ?? (_verifyAccountCommand = new RelayCommand<AccountViewModel>(VerifyAccount));
            }
        }
        void VerifyAccount(AccountViewModel accountViewModel)
        {
            accountViewModel.VerifyAccount();
        }

        RelayCommand<AccountViewModel> _resetProxyAccountCommand;
        public RelayCommand<AccountViewModel> ResetProxyAccountCommand
        {
            get
            {
                return _resetProxyAccountCommand ?? (_resetProxyAccountCommand = new RelayCommand<AccountViewModel>(ResetProxyAccount));
            }
        }
        void ResetProxyAccount(AccountViewModel accountViewModel)
        {
            accountViewModel.ResetProxyAccount();
        }



        #endregion

        #region Account Management


        /// <summary>
        /// The collection also serves as the lock object for AccountViewModelListCopy, so code that
        /// takes a snapshot locks on this instance.
        /// </summary>
        public ObservableRangeCollection<AccountViewModel> AccountViewModelList
        {
            get
            {
                return _accountViewModelList;
            }
            set
            {
                _accountViewModelList = value;
            }
        }

        public BrowserProxyService BrowserProxyService { get; set; }

        ObservableRangeCollection<AccountViewModel> _accountViewModelList;


        AccountViewModel _activeViewModel;
        public AccountViewModel ActiveViewModel
        {
            get
            {
                return _activeViewModel;
            }
            set
            {
                _activeViewModel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Adds the wrapper to the list, under the lock the snapshots take, and then registers a
        /// browser for its account. The background loops pick the account up on their next
        /// snapshot.
        /// </summary>
        public void RegisterAccountViewModel(AccountViewModel vm)
        {
            lock (AccountViewModelList)
            {
                AccountViewModelList.Add(vm);
            }
            BrowserProxyService.RegisterBrowser(vm.Account);
        }

        /// <summary>
        /// Deletes only after confirmation. The wrapper leaves the list first, so later loop
        /// snapshots no longer include it. Then the browser is removed, the account leaves storage,
        /// its cookie folder is deleted on a delay, and the destination lists resync to the
        /// remaining accounts. Answers whether the account was deleted.
        /// </summary>
        public bool DeleteAccountViewModel(AccountViewModel vm)
        {
            if (!Navigation.DisplayConfirmationMessage(Localizations.Account_ConfirmAccountDelete)) return false;
            lock (AccountViewModelList)
            {
                AccountViewModelList.Remove(vm);
            }
            BrowserProxyService.RemoveBrowser(vm.Account);
            ModelStorage.RemoveAccount(vm.Account);
            DeleteCookiesFolder(vm.Account.UniqueName);
            SynchroniseDestinationListsAccounts();
            return true;
        }

        /// <summary>
        /// The folder is the account's browser cookie folder, BrowserCookies/<unique name>.
        /// Deletion runs on a background task after a 15-second pause, so the UI is not blocked;
        /// any failure is logged under "DeleteCookiesFolder" and never thrown to the caller.
        /// </summary>
        void DeleteCookiesFolder(String uniqueName)
        {
            CampaignServices.ExecuteAsync(() =>
                {
                    Thread.Sleep(15000);
                    try
                    {
                       // Recursive delete removes the folder with all files and subfolders inside
                       // it.
                       Directory.Delete(CampaignServices.GetFullLocalPath("BrowserCookies/" + uniqueName), true);
                    }
                    catch (Exception ex)
                    {
                        CampaignServices.LogException(ex, "DeleteCookiesFolder");
                    }
                });
        }

        /// <summary>
        /// Loads storage and then wraps each stored account in a view model with its own Publisher.
        /// It must run before the background loops start, since they only iterate registered
        /// wrappers.
        /// </summary>
        public void InitialiseStorage()
        {
            ModelStorage.Initialise();
            foreach (Account act in ModelStorage.Accounts)
            {
                RegisterAccountViewModel(new AccountViewModel(act, new Publisher(act.UniqueName, AppRuntimePoolService),
                                                              BrowserProxyService, this, Profile));
            }
        }

        /// <summary>
        /// Fetched from the IOC container on each access; the same pool is passed to every
        /// Publisher and queried when looking for orphaned browsers.
        /// </summary>
        public AppRuntimePoolService AppRuntimePoolService
        {
            get { return MassPlanner.DTO.Services.IOCProvider.Instance.Get<AppRuntimePoolService>(); }
        }

        /// <summary>
        /// Starts the periodic save loop, the browser IPC service, the account and campaign loop,
        /// and the feed loop, in that order. Each loop runs forever on its own long-running task.
        /// </summary>
        public void InitialiseLongRunningAsyncTasks()
        {
            InitAsyncSaveTask();
            BrowserProxyService.RegisterIPCService();
            InitAccountTasks();
            InitRssTasks();
        }


        /// <summary>
        /// Every 10 seconds, while processing is allowed, runs one feed extraction step for each
        /// started campaign, with 100 ms between campaigns. When processing is off it just waits
        /// and checks again.
        /// </summary>
        void InitRssTasks()
        {

            CampaignServices.ExecuteAsyncLong(() =>
                {
                    while (true)
                    {
                        Thread.Sleep(10000);
                        int i = 0;
                       
                        if (!ModelStorage.Runtime.CanDoProcessing)
                        {
                            continue;
                        }
                       
                        // ToList takes a snapshot of the started campaigns, so the foreach is not
                        // affected if campaigns change while feeds are read.
                        var campaigns = Profile.CampaignListCopy.Where(x => x.IsStarted).ToList();
                        foreach (var campaign in campaigns)
                        {
                            Thread.Sleep(100);
                            
                            FeedService.ExecuteFeedContentExtractorStep(campaign.FeedList, campaign, null, false);
                        }
                    }
                });
        }



        #endregion




        #region Breadcrumb

        /// <summary>
        /// Full trail from the root page; created on first read and replaced only through the
        /// setter.
        /// </summary>
        public ObservableRangeCollection<BreadCrumb> BreadCrumbsList
        {
            get
            {
                if (_breadCrumbsList == null)
                {
                    _breadCrumbsList = new ObservableRangeCollection<BreadCrumb>();
                }
                return _breadCrumbsList;
            }
            set
            {
                _breadCrumbsList = value;
            }
        }

        /// <summary>
        /// Holds only the newest crumb after AddBreadCrumb, or only the root crumb after a reset
        /// followed by an Add…BreadCrumb call.
        /// </summary>
        public ObservableRangeCollection<BreadCrumb> BreadCrumbsListLastOnly
        {
            get
            {
                if (_breadCrumbsListLastOnly == null)
                {
                    _breadCrumbsListLastOnly = new ObservableRangeCollection<BreadCrumb>();
                }
                return _breadCrumbsListLastOnly;
            }
            set
            {
                _breadCrumbsListLastOnly = value;
            }
        }

        ObservableRangeCollection<BreadCrumb> _breadCrumbsList;
        ObservableRangeCollection<BreadCrumb> _breadCrumbsListLastOnly;

        #endregion



        #region AccountTasks


        /// <summary>
        /// Candidates are invisible browsers that are created, initialized and connected to an
        /// external browser. A candidate is killed when no runtime in the pool belongs to its
        /// account, or when every runtime for that account is free and not flagged with
        /// AllowConnectedItemInCaseOfSuccess.
        /// </summary>
        void KillUnattachedInvisibleBrowsers()
        {
            var items = BrowserProxyService.BrowserProxyListCopy.Where(
                x => !x.IsVisible && x.IsConnectedToExternalBrowser && x.IsInitialized && x.IsCreated);
            // All() is true on an empty pool, so with no runtimes every candidate counts as an
            // orphan. For example, a browser whose cookie folder matches one busy runtime is kept,
            // and one whose only matching runtime is free is killed.
            var orphanItems = items.Where(x => AppRuntimePoolService.AppRuntimeList.All(y => (y.IsFree() && y.AllowConnectedItemInCaseOfSuccess==false) || y.UniqueAccountName!=x.BrowserCookieFolderName));
            foreach (var orphan in orphanItems)
            {
                orphan.KillExternalBrowser();
            }   

        }

        /// <summary>
        /// Ticks every 2 seconds. On each tick it may write the liveness file and clean up
        /// browsers. Then, unless processing is off or night mode is active, it runs three passes:
        /// account manager steps, campaign scheduler steps with hand-off of due items to accounts,
        /// and publisher sender steps.
        /// </summary>
        void InitAccountTasks()
        {
            CampaignServices.ExecuteAsyncLong(() =>
            {
                // j and k live across ticks as separate counters for the liveness file and the
                // browser cleanup.
                int j = 0;
                int k = 0;

                while (true)
                {
                    Thread.Sleep(2000);
                    int i = 0;

                    j++;
                    k++;

                    // j reaches 8 every eighth tick, so "isalive.txt" in the current directory is
                    // rewritten about every 16 seconds.
                    if (j >=8 )
                    {
                        File.WriteAllText("isalive.txt","alive");
                        j = 0;
                    }
                    // k must exceed 4, so cleanup runs every fifth tick, about every 10 seconds.
                    // Both this and the liveness write come before the processing and night-mode
                    // checks, so they continue while scheduling is paused.
                    if (k > 4)
                    {
                        k = 0;
                        KillUnattachedInvisibleBrowsers();
                    }

                    if (!Runtime.CanDoProcessing)
                    {
                        continue;
                    }
                   

                    // CheckNightMode recomputes the night-mode flag on each tick, so the loop
                    // resumes as soon as the profile reports it inactive.
                    if (CheckNightMode())
                    {
                        continue;
                    }

                    // Works on a snapshot, so accounts added or deleted meanwhile only take effect
                    // on the next tick; the counter passed to SleepAfterIterations restarts at
                    // zero for each pass.
                    foreach (AccountViewModel avm in AccountViewModelListCopy)
                    {
                        CampaignServices.SleepAfterIterations(i++, 10);
                        avm.ExecuteAccountManagerStep();
                    }
                    i = 0;
                    // For each campaign, advances its scheduler and then passes each due item to
                    // the view model of the account named in Item1, with Item2 as the scheduled
                    // payload. Every returned name must belong to a registered account.
                    foreach (var campaign in ModelStorage.Profile.CampaignListCopy)
                    {
                        CampaignServices.SleepAfterIterations(i++, 1);
                        campaign.ExecuteSchedulerStep();
                        var itemsToSchedule = campaign.GetNextItemsToSchedule();
                        foreach (var item in itemsToSchedule)
                        {
                            var avm = GetAccountViewModel(item.Item1);
                            avm.ScheduleCampaign(campaign, item.Item2);
                        }
                    }
                    i = 0;
                    // Third pass: each account's own Publisher runs its sender step, after the
                    // scheduling pass above has queued new work.
                    foreach (AccountViewModel avm in AccountViewModelListCopy)
                    {
                        CampaignServices.SleepAfterIterations(i++, 10);
                        avm.Publisher.ExecuteSenderStep();
                    }
                }
            });
        }


        /// <summary>
        /// Asks the profile to refresh its night-mode state and returns the refreshed flag, so the
        /// value is never a stale one from an earlier tick.
        /// </summary>
        bool CheckNightMode()
        {
          
            Profile.CheckNightModeActive();
            return Profile.IsNightModeActive;
        }


        /// <summary>
        /// Copies the list to a new List while holding the lock on the collection. Callers can then
        /// enumerate from any thread without holding the lock, and later additions or removals do
        /// not affect the copy.
        /// </summary>
        protected IEnumerable<AccountViewModel> AccountViewModelListCopy
        {
            get
            {
                lock (AccountViewModelList)
                {
                    return AccountViewModelList.ToList();
                }
            }
        }

        /// <summary>
        /// Saves storage every 120 seconds, with the first save two minutes after start, and bumps
        /// the backup save counter after each save.
        /// </summary>
        void InitAsyncSaveTask()
        {
            CampaignServices.ExecuteAsyncLong(() =>
            {
                while (true)
                {
                    Thread.Sleep(120000);
                    ModelStorage.Save(false);
                    ModelStorage.IncrementBackupSaveCounter();
                }
            });
        }

        /// <summary>
        /// Asks every destination list to sync the given account's groups; UpdatedPages does the
        /// same for pages.
        /// </summary>
        public void UpdatedGroups(Account account)
        {
            foreach (var destinationList in ModelStorage.Profile.DestinationListCopy)
            {
                destinationList.SynchronizeGroups(account);
            }
        }

        public void UpdatedPages(Account account)
        {
            foreach (var destinationList in ModelStorage.Profile.DestinationListCopy)
            {
                destinationList.SynchronizePages(account);
            }
        }

        /// <summary>
        /// Links each wrapped group, page and wall in every destination list back to its account
        /// wrapper through Notifications, then recomputes that wrapper's numbers. Afterwards it
        /// sets up destination list monitoring for every campaign.
        /// </summary>
        public void SynchronizeLoadedStorage()
        {

            #region destination list

            foreach (var destinationList in Profile.DestinationListCopy)
            {
                foreach (DestinationListAccountWrapper wrap in destinationList.WrappedAccounts)
                {
                    foreach(var item in wrap.WrappedGroups)
                    {
                        item.Notifications = wrap;
                    }
                    foreach (var item in wrap.WrappedPages)
                    {
                        item.Notifications = wrap;
                    }
                    // Unlike groups and pages, each account wrapper has exactly one wall, so it is
                    // linked directly.
                    wrap.WrappedWall.Notifications = wrap;

                    // Called after all of the wrapper's items point back to it, so the counts
                    // include every group, page and the wall.
                    wrap.UpdateNumbers();
                }
            }
          
            #endregion

            #region campaign

            foreach (var campaign in Profile.CampaignListCopy)
            {
                foreach (var item in campaign.WrappedDestinationLists)
                {
                    item.SetUpDestinationListMonitoring();
                }
            }
            #endregion


        }

        /// <summary>
        /// Records an "app started" line and a line showing the number of account references in the
        /// profile, neither marked as an error.
        /// </summary>
        public void AddStartupStatusItems()
        {
            Profile.RuntimeStatus.AddStatusItem(Localizations.StatusInfo_AppStarted, false);
            Profile.RuntimeStatus.AddStatusItem(string.Format(Localizations.StatusInfo_AccountsInfo, Profile.AccountReferenceList.Count), false);
        }

        /// <summary>
        /// Does nothing in dev mode. Otherwise it starts a loop that, about once a second, checks
        /// whether a sign-in is needed. The first attempt is immediate. Each later attempt follows
        /// a 60-second countdown shown in AutoLoginStatus, so retries are roughly a minute apart.
        /// </summary>
        public void InitAutoLogin()
        {
            if (ClientConstants.IsDevMode) return;
            // Captured by the loop's lambda, so both values persist across iterations of the loop.
            bool firstTime = true;
            int loginFailCounter = 0;
            CampaignServices.ExecuteAsyncLong(() =>
            {
                while (true)
                {
                    try
                    {
                        // A sign-in is attempted only while the runtime is logged out and
                        // Autologin is on; in any other state the status text is cleared.
                        if (!Runtime.IsLoggedIn && Profile.Autologin)
                        {
                            // On the first pass firstTime makes the loop break at once, skipping
                            // the countdown. On later passes it counts from 60 down to 1, updating
                            // the status each second, and stops early if Autologin is turned off.
                            for (int i = 60; i > 0; i--)
                            {
                                if (firstTime)
                                {
                                    firstTime = false;
                                    break;
                                }
                                Runtime.AutoLoginStatus = string.Format(Localizations.StatusInfo_AutoLoginRetry, i);
                                Thread.Sleep(1000);
                                if (!Profile.Autologin)
                                {
                                    break;
                                }
                            }
                            var processSuccess = false;

                            // The counter starts at 0, is reset to 15 whenever it reaches 0 or
                            // less, and is decremented once per attempt; it is also reset to 15
                            // when a sign-in is detected.
                            if (loginFailCounter <= 0)
                            {
                                loginFailCounter = 15;
                                processSuccess = false;
                            }
                            loginFailCounter--;

                            // Covers the case where a sign-in succeeded during the countdown;
                            // Login is then not called again on this pass.
                            if (Runtime.IsLoggedIn)
                            {
                                processSuccess = true;
                                loginFailCounter = 15;
                            }



                            //try to login
                            if (!processSuccess)
                            {

                                 // Runs the same Login used by the login command, so its status
                                 // messages show on the login screen during retries.
                                 int loginResult = Login();
                                if (loginResult == -1)
                                {
                                    processSuccess = true;
                                }

                            }

                        }
                        else
                        {
                            Runtime.AutoLoginStatus = "";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception is logged under "InitAutologin", followed by a 10-second
                        // pause plus the usual 1-second wait, so a failing attempt cannot spin the
                        // loop.
                        CampaignServices.LogException(ex, "InitAutologin");
                        Thread.Sleep(10000);
                    }
                    Thread.Sleep(1000);
                }
            });
        }

        #endregion


    }
}
