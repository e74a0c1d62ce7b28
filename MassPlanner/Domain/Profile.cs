/*
 * Holds a user's persisted settings and collections in Profile, plus a RuntimeStatus for
 * session-only state that is never written with it. Profile properties tagged ProtoMember 1 to 12
 * form the protobuf-net contract. Night-mode hours, notifications, autologin and licence text are
 * not tagged. Collection getters create an empty collection on first read, so callers never
 * receive null. Campaign and destination lists are changed under a lock on the collection, and
 * readers iterate the Copy snapshots instead. RuntimeStatus derives CanDoProcessing from login and
 * connection, keeps a newest-first status log capped at 300 entries, and turns the server's module
 * list into feature flags through UpdateModuleStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Common.DTO;
using MassPlanner.Domain.Base;
using MassPlanner.DTO.Services;
using MassPlanner.DTO.Utils;
using MassPlanner.Service;
using ProtoBuf;

namespace MassPlanner.Domain
{
    /// <summary>
    /// Carries both Serializable and ProtoContract, but protobuf-net writes only the
    /// ProtoMember-tagged properties; [NonSerialized] on the runtime status field affects only
    /// formatter-based serialization.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class Profile : DomainBase
    {
        /// <summary>
        /// Stays null until PostExtractorInfo is first read; the getter then creates an empty
        /// instance.
        /// </summary>
        private PostExtractorProfileInfo _postExtractorInfo;
        private Statistics _statistics;
        /// <summary>
        /// Created on first read; the setter raises no change notification, so bindings keep
        /// showing a replaced instance until something else refreshes them.
        /// </summary>
        public Statistics Statistics
        {
            get
            {
                if (_statistics == null) { _statistics = new Statistics(); }
                return _statistics;
            }
            set { _statistics = value; }
        }

        public PostExtractorProfileInfo PostExtractorInfo
        {
            get
            {
                if (_postExtractorInfo == null) { _postExtractorInfo = new PostExtractorProfileInfo(); }
                return _postExtractorInfo;
            }
            set { _postExtractorInfo = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Start of the night window; each assignment re-evaluates IsNightModeActive immediately
        /// through CheckNightModeActive.
        /// </summary>
        DateTime _hour1Limit;
        public DateTime Hour1Limit
        {
            get { return _hour1Limit; }
            // Notifies first, then recomputes; the recompute reads EnableNightMode and both
            // limits, so partial updates are evaluated against whatever the other limit currently
            // holds.
            set { _hour1Limit = value; RaisePropertyChanged(); CheckNightModeActive(); }
        }

        /// <summary>
        /// End of the night window, compared against Hour1Limit in CheckNightModeActive.
        /// </summary>
        DateTime _hour2Limit;
        public DateTime Hour2Limit
        {
            get { return _hour2Limit; }
            set { _hour2Limit = value; RaisePropertyChanged(); CheckNightModeActive(); }
        }

        private bool _isLeftMenuMaximized;
        private bool runAppAtSystemStartup;
        private int _maxSimoultaneousBrowsers;
        private bool showSysTrayTooltip;
        private bool _recreateDesktopShortcuts;
        private Platform _platform;
        private ObservableRangeCollection<string> _accounts;
        private ObservableRangeCollection<Campaign> _campaignList;
        private ObservableRangeCollection<DestinationList> _destList;
        private string _email;
        private ObservableRangeCollection<Notification> _notifications;
        private string _password;
        private ExternalResourcesRegistry _resourceRegistry;
        /// <summary>
        /// Session-only state; the RuntimeStatus getter recreates it whenever this field is null,
        /// for example after formatter deserialization.
        /// </summary>
        [NonSerialized]
        private RuntimeStatus _runtimeStatus;
        /// <summary>
        /// Also assigned in the constructor; through CurrentCulture it is persisted as tag 12.
        /// </summary>
        private string _currentCulture = "en-US";
        #region Night mode

        private bool _enableNightMode;
        /// <summary>
        /// Turning this off forces IsNightModeActive to false; turning it on evaluates the current
        /// time against the two limits straight away.
        /// </summary>
        public bool EnableNightMode
        {
            get { return _enableNightMode; }
            set
            {
                _enableNightMode = value;
                RaisePropertyChanged();
                CheckNightModeActive();
            }
        }

        /// <summary>
        /// Derived flag, written by CheckNightModeActive; it changes only when that method runs,
        /// not as the clock passes a limit on its own.
        /// </summary>
        private bool _isNightModeActive;

        public bool IsNightModeActive
        {
            get { return _isNightModeActive; }
            set { _isNightModeActive = value; RaisePropertyChanged(); }
        }


        #endregion
        /// <summary>
        /// Defaults for a new profile. Assigning RunAppAtSystemStartup here calls
        /// CampaignServices.RunAppAtStartup on every construction. Both hour setters run
        /// CheckNightModeActive, but EnableNightMode is still false, so IsNightModeActive stays
        /// false whatever the order of the two assignments.
        /// </summary>
        public Profile()
        {
            RecreateDesktopShortcuts = true;
            RunAppAtSystemStartup = true;
            ShowSysTrayTooltip = true;
            CurrentCulture = "en-US";
            IsLeftMenuMaximized=true;
            Autologin=true;
            Hour2Limit = new DateTime(2000, 1, 1, 7, 0, 0);
            Hour1Limit = new DateTime(2000, 1, 1, 22, 0, 0);          
        }

        /// <summary>
        /// Compares the value GetAllMinutes returns for the current local time with the values for
        /// both limits. Equal limits mean no window. A smaller Hour1Limit value means a same-day
        /// window. A larger one means the window wraps through the end of the day. The defaults of
        /// 22:00 and 07:00 fall into the wrapping case.
        /// </summary>
        public void CheckNightModeActive()
        {
            if (!EnableNightMode)
            {
                IsNightModeActive = false;
                return;
            }

            var nowTime = CampaignServices.GetAllMinutes(CampaignServices.LocalDateTime);
            var limit1Time = CampaignServices.GetAllMinutes(Hour1Limit);
            var limit2Time = CampaignServices.GetAllMinutes(Hour2Limit);


            // Identical start and end never count as night, rather than as a 24-hour window.
            if (limit1Time==limit2Time)
            {
                IsNightModeActive = false;

            }
            else if (limit1Time < limit2Time)
            {
                // Both ends are inclusive: with limit1Time 60 and limit2Time 300, now values of
                // 60, 200 and 300 are active, 301 is not.
                IsNightModeActive = nowTime >= limit1Time && nowTime <= limit2Time;
            }
            else
            {
              // Wrapping window: with limit1Time 1320 and limit2Time 420, now 1400 (>= 1320) and
              // now 60 (<= 420) are active, now 720 matches neither side and is inactive.
              IsNightModeActive = nowTime >= limit1Time || nowTime <= limit2Time;
            }
        }

        public bool IsLeftMenuMaximized
        {
            get { return _isLeftMenuMaximized; }
            set { _isLeftMenuMaximized = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Tag numbers are the protobuf wire identity, so existing numbers must keep their meaning
        /// for saved profiles to load. The flags that default to true are required, so that false
        /// is written and not replaced by the constructor's true on load.
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public bool RunAppAtSystemStartup
        {
            get { return runAppAtSystemStartup; }
            // Every assignment, including the constructor and deserialization, registers or
            // removes the startup entry through CampaignServices; no change notification is
            // raised.
            set
            {
                runAppAtSystemStartup = value;
                if (runAppAtSystemStartup)
                {
                    CampaignServices.RunAppAtStartup(true);
                }
                else
                {
                    CampaignServices.DeleteAppFromStartup(true);
                }
            }
        }         

        /// <summary>
        /// Created on demand because its field is excluded from serialization and may be null on a
        /// loaded profile.
        /// </summary>
        public RuntimeStatus RuntimeStatus
        {
            get
            {
                if (_runtimeStatus == null) { _runtimeStatus = new RuntimeStatus(); }
                return _runtimeStatus;
            }
            set { _runtimeStatus = value; }
        }

        [ProtoMember(2)]
        public int MaxSimultaneousBrowsers
        {
            // Any stored value of zero or less is replaced by 15 and kept, so a profile loaded
            // with 0 reports and retains 15.
            get
            {
                if (_maxSimoultaneousBrowsers <= 0)
                {
                    _maxSimoultaneousBrowsers = 15;
                }
                return _maxSimoultaneousBrowsers;
            }
            set
            {
                _maxSimoultaneousBrowsers = value;
                RaisePropertyChanged();

                // Resizes the runtime pool through the IOC container on every assignment. The
                // container must therefore resolve AppRuntimePoolService whenever this setter
                // runs, deserialization included. The raw assigned value is passed, not the
                // defaulted one.
                IOCProvider.Instance.Get<AppRuntimePoolService>().SetNumberOfAppRuntime(_maxSimoultaneousBrowsers);
            }
        }

        /// <summary>
        /// Plain persisted flag with no change notification, like RecreateDesktopShortcuts below.
        /// </summary>
        [ProtoMember(3, IsRequired = true)]
        public bool ShowSysTrayTooltip
        {
            get { return showSysTrayTooltip; }
            set { showSysTrayTooltip = value; }
        }

        [ProtoMember(4, IsRequired = true)]
        public bool RecreateDesktopShortcuts
        {
            get { return _recreateDesktopShortcuts; }
            set { _recreateDesktopShortcuts = value; }
        }

        [ProtoMember(5)]
        public Platform Platform
        {
            get { return _platform; }
            set { _platform = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Account references stored as strings under tag 6; created empty on first read.
        /// </summary>
        [ProtoMember(6)]
        public ObservableRangeCollection<string> AccountReferenceList
        {
            get
            {

                if (_accounts == null)
                {
                    _accounts = new ObservableRangeCollection<string>();
                }
                return _accounts;
            }
            set
            {
                _accounts = value;
            }
        }

        /// <summary>
        /// AddNewCampaign and DeleteCampaign lock on this instance; code that iterates while other
        /// threads may write should use CampaignListCopy.
        /// </summary>
        [ProtoMember(7)]
        public ObservableRangeCollection<Campaign> CampaignList
        {
            get
            {
                if (_campaignList == null)
                {
                    _campaignList = new ObservableRangeCollection<Campaign>();
                }
                return _campaignList;
            }
            set
            {
                _campaignList = value;
            }
        }
     

        /// <summary>
        /// Guarded by locks on this instance in AddNewDestinationList and DeleteDestinationList;
        /// iterate DestinationListCopy instead of this list.
        /// </summary>
        [ProtoMember(8)]
        public ObservableRangeCollection<DestinationList> DestinationList
        {
            get
            {
                if (_destList == null)
                {
                    _destList = new ObservableRangeCollection<DestinationList>();
                }
                return _destList;
            }
            set
            {
                _destList = value;
            }
        }

        [ProtoMember(9)]
        public string Email
        {
            get { return _email; }
            set { _email = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Not protobuf-tagged, so notifications are not part of the saved contract; changes here
        /// are followed by RefreshNotifications so the unread counters update.
        /// </summary>
        public ObservableRangeCollection<Notification> Notifications
        {
            get
            {

                if (_notifications == null)
                {
                    _notifications = new ObservableRangeCollection<Notification>();
                }
                return _notifications;
            }
            set
            {
                _notifications = value;
            }
        }
      
        [ProtoMember(10)]
        public string Password
        {
            get { return _password; }
            set { _password = value; RaisePropertyChanged(); }
        }
       
        /// <summary>
        /// Walks a snapshot, so destination lists added or removed during the sync do not disturb
        /// the loop; each list reconciles itself against the given accounts.
        /// </summary>
        public void SynchroniseDestinationLists(IEnumerable<Account> accountList)
        {
            foreach (var destList in DestinationListCopy)
            {
                destList.SynchronizeAccounts(accountList);
            }
        }

        /// <summary>
        /// The lock is held only while ToList copies the references, so the returned list can be
        /// iterated freely; the DestinationList objects themselves are shared, not copied.
        /// </summary>
        public IEnumerable<DestinationList> DestinationListCopy
        {
            get
            {
                lock (DestinationList)
                {
                    return DestinationList.ToList();
                }
            }
        }
      
        public DestinationList AddNewDestinationList(string name)
        {
            // Fully qualified because inside this class the name DestinationList refers to the
            // property, not the type; the list is built outside the lock and only the Add is
            // guarded.
            var dest = MassPlanner.Domain.DestinationList.NewDestList(name);
            lock (DestinationList)
            {
                DestinationList.Add(dest);
            }
            return dest;
        }

        public Campaign AddNewCampaign(string name, CampaignType type)
        {
            // The new campaign receives the profile's shared ResourceRegistry, and its publishing
            // status is refreshed before other threads can see it in the list.
            var camp = Campaign.NewCampaign(name, ResourceRegistry, type);
            camp.RefreshPublishingStatus();
            lock (CampaignList)
            {
                CampaignList.Add(camp);
            }
            return camp;
        }

        public void DeleteDestinationList(DestinationList destinationList)
        {
            lock (DestinationList)
            {
                DestinationList.Remove(destinationList);
            }
        }

        /// <summary>
        /// Refresh after removal so HasUnreadNotifications and NoUnreadNotifications reflect the
        /// deleted item.
        /// </summary>
        public void DeleteNotification(Notification notification)
        {
            Notifications.Remove(notification);
            RefreshNotifications();
        }

        public void DeleteCampaign(Campaign campaign)
        {
            lock (CampaignList)
            {
                CampaignList.Remove(campaign);
            }
        }

        /// <summary>
        /// Persisted as tag 11; when absent it is created with the "CampaignImageData" name and
        /// then shared by every campaign made through AddNewCampaign.
        /// </summary>
        [ProtoMember(11)]
        public ExternalResourcesRegistry ResourceRegistry
        {
            get
            {
                if (_resourceRegistry == null)
                {
                    _resourceRegistry = new ExternalResourcesRegistry(ModelStorageService.CampaignImagesFolder);
                }
                return _resourceRegistry;
            }
            set
            {
                _resourceRegistry = value;
            }
        }

        [ProtoMember(12)]
        public string CurrentCulture
        {
            get { return _currentCulture; }
            set { _currentCulture = value; RaisePropertyChanged(); }
        }

        private bool _autologin;
        /// <summary>
        /// Not protobuf-tagged; the constructor turns it on for new profiles.
        /// </summary>
        public bool Autologin
        {
            get { return _autologin; }
            set { _autologin = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Opening a notification also marks it read, so the unread counters are refreshed;
        /// collapsing leaves read state alone and needs no refresh.
        /// </summary>
        public void ExpandNotification(Notification notification)
        {
            notification.IsDetailsVisible = true;
            notification.MarkAsRead();
            RefreshNotifications();
        }

        public void CollapseNotification(Notification notification)
        {
            notification.IsDetailsVisible = false;
        }

        public void DeleteNotifications()
        {
            Notifications.Clear();
            RefreshNotifications();
        }

        public void MarkAllNotificationsAsRead()
        {
            foreach (var notification in this.Notifications)
            {
                notification.MarkAsRead();
            }
            RefreshNotifications();
        }

        /// <summary>
        /// Copies display data from the server's user record and rebuilds the licence text from it.
        /// </summary>
        public void UpdateProfile(UserDTO userDto)
        {
            this.Name = userDto.FullName;           
            this.AccountRenewalDate = userDto.AccountRenewalDate;
            this.LicenseInfo = GetLicenseInfoText(userDto);
        }

        private string _licenseInfo;
        public string LicenseInfo
        {
            get { return _licenseInfo; }
            set { _licenseInfo = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Trial and cancelled-monthly licences get their own localized text with the remaining
        /// days filled in. Unlimited lifetime licences show no text. Every other licence type uses
        /// the generic format, also with remaining days.
        /// </summary>
        private string GetLicenseInfoText(UserDTO userDto)
        {
            switch (userDto.LicenseType)
            {
                case LicenseType.FreeTrial:

                    return string.Format(
                        Properties.Localizations.License_Info_FreeTrial,
                        userDto.RemainingDaysToExpiration);

                case LicenseType.CancalledMonthly:

                    return string.Format(
                        Properties.Localizations.License_Info_Cancelled,
                        userDto.RemainingDaysToExpiration);
                case LicenseType.FreeLifetimeUnlimited:

                    return "";

                default:

                    return string.Format(
                        Properties.Localizations.License_Info_Other,
                        userDto.RemainingDaysToExpiration);
            }
        }

        private DateTime _accountRenewalDate;
        public DateTime AccountRenewalDate
        {
            get { return _accountRenewalDate; }
            set { _accountRenewalDate = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Both counters have no backing field, so their change must be announced by hand after any
        /// change to the list or to read state.
        /// </summary>
        public void RefreshNotifications()
        {
            RaisePropertyChanged("HasUnreadNotifications");
            RaisePropertyChanged("NoUnreadNotifications");
        }

        public bool HasUnreadNotifications
        {
            get { return this.Notifications.Any(x => x.IsRead == false); }
        }


        /// <summary>
        /// Capped for the badge: 12 unread yields 9, 3 unread yields 3, none yields 0.
        /// </summary>
        public int NoUnreadNotifications
        {
            get
            {
                var unreadNotifications = this.Notifications.Count(x => x.IsRead == false);
                return unreadNotifications > 9 ? 9 : unreadNotifications;
            }
        }

        /// <summary>
        /// Snapshot taken under the same lock the add and delete methods use.
        /// </summary>
        public IEnumerable<Campaign> CampaignListCopy
        {
            get { lock (CampaignList) { return CampaignList.ToList(); } }
        }

        public void AddLowPostNotification(Campaign campaign)
        {
            var notification = Notification.GetLowPostNotification(campaign);
            AddReplaceOlderNotification(notification);
        }

        /// <summary>
        /// The only Add method here that marshals onto the UI thread via CheckBeginInvokeOnUI; the
        /// low-post and read-only variants run on the caller's thread.
        /// </summary>
        public void AddInvalidAccountNotification(Account account)
        {
            CampaignServices.CheckBeginInvokeOnUI(() =>
            {
                var notification = Notification.GetInvalidAccountNotification(account);
                this.AddReplaceOlderNotification(notification);
            });
        }

        public void AddReadOnlyDestinationNotification(Account account, Destination destination)
        {
            var notification = Notification.GetReadOnlyDestinationNotification(account, destination);
            AddReplaceOlderNotification(notification);
        }

        /// <summary>
        /// De-duplicates by the pair Code and SecondaryCode. Every existing match is removed and
        /// the new notification goes to index 0, so two old entries plus one new one leave a single
        /// entry on top. Collection-changed events are suspended around the removal and insert, and
        /// one reset is sent afterwards.
        /// </summary>
        public void AddReplaceOlderNotification(Notification notification)
        {
            var matching = this.Notifications.Where(x => x.Code == notification.Code && x.SecondaryCode == notification.SecondaryCode).ToList();
            Notifications.SuspendCollectionChangedEvent();
            Notifications.RemoveRange(matching);
            Notifications.Insert(0, notification);
            Notifications.ResumeCollectionChangedEvent();
            Notifications.SendResetNotification();
            RefreshNotifications();
        }
    }

    /// <summary>
    /// Session state held by the profile but never saved; every change is announced through
    /// PropertyNotifier.
    /// </summary>
    public class RuntimeStatus : PropertyNotifier
    {
        string _uniqueFile;
        /// <summary>
        /// Both inputs return true in dev mode, so processing is always allowed there; setters of
        /// either input raise this property's change too.
        /// </summary>
        public bool CanDoProcessing
        {
            get
            {
                return (IsLoggedIn && IsConnectedToServer);
            }
        }
      

        /// <summary>
        /// Starts assuming a connection; this constructor is where ModulesStatus is first created,
        /// so it is never null unless replaced through its setter.
        /// </summary>
        public RuntimeStatus()
        {
            IsConnectedToServer = true;
            ModulesStatus = new ModuleStatus();
        }
        public virtual string UniqueFile
        {
            get
            {
                return _uniqueFile;
            }
            set
            {
                _uniqueFile = value;
                RaisePropertyChanged();
            }
        }


        string _loginStatus;
        public virtual string LoginStatus
        {
            get
            {
                return _loginStatus;
            }
            set
            {
                _loginStatus = value;
                RaisePropertyChanged();
            }
        }

        string _autoLoginStatus;
        public virtual string AutoLoginStatus
        {
            get
            {
                return _autoLoginStatus;
            }
            set
            {
                _autoLoginStatus = value;
                RaisePropertyChanged();
            }
        }

        Version _uniqueFileVersion;
        public virtual Version UniqueFileVersion
        {
            get
            {
                return _uniqueFileVersion;
            }
            set
            {
                _uniqueFileVersion = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// With no known version an update is always needed; otherwise only a strictly newer
        /// version triggers one, so 1.2 against 1.3 gives true and 1.3 against 1.3 gives false.
        /// </summary>
        public virtual bool UniqueFileNeedsUpdate(Version newVersion)
        {

            if (UniqueFileVersion == null)
            {
                return true;
            }
            return UniqueFileVersion < newVersion;
        }

        ObservableRangeCollection<StatusItem> _statusItems;
        public ObservableRangeCollection<StatusItem> StatusItems
        {
            get
            {
                if (_statusItems == null)
                {
                    _statusItems = new ObservableRangeCollection<StatusItem>();
                }
                return _statusItems;
            }
            set
            {
                _statusItems = value;
            }
        }

        string _lastStatusMessage;
        public string LastStatusMessage
        {
            get { return _lastStatusMessage; }
            set { _lastStatusMessage = value; RaisePropertyChanged(); }
        }

        bool _isImportant;
        public bool LastStatusIsImportant
        {
            get { return _isImportant; }
            set { _isImportant = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// One entry of the activity log; IsGlobal marks entries not tied to an account.
        /// </summary>
        public class StatusItem
        {
            public Account Account { get; set; }
            public string Text { get; set; }
            public bool IsGlobal { get; set; }
            public DateTime Created { get; set; }
            private string createdText;
            /// <summary>
            /// Formatted once on first read and cached, so changing Created afterwards does not
            /// change the text.
            /// </summary>
            public string CreatedText
            {
                get
                {
                    if (createdText == null)
                    {
                        createdText = CampaignServices.DisplayDateShort(Created);
                    }
                    return createdText;
                }
            }
            public string AccountText
            {
                get
                {
                    if (Account == null) return string.Empty;
                    return Account.Name;
                }
            }
            public bool IsImportant { get; set; }
            public bool IsError { get; set; }
        }

        /// <summary>
        /// Updates only the last-message fields; no log entry is added.
        /// </summary>
        public void AddStatusInfo(string text, bool isImportant = false)
        {
            LastStatusMessage = text;
            LastStatusIsImportant = isImportant;
        }

        /// <summary>
        /// Builds the entry on the UI thread. The newest entry goes in at index 0. Once the count
        /// passes 300, the last and oldest entry is dropped, so the 301st insert removes one item
        /// and the log stays at 300. It also updates the last-message fields.
        /// </summary>
        public void AddStatusItem(string text, bool isImportant = false, Account accountItem = null, bool isError=false)
        {
            CampaignServices.CheckBeginInvokeOnUI(() =>
            {
                var item = new StatusItem();
                item.Text = text;
                item.Account = accountItem;
                item.IsGlobal = (accountItem == null);
                item.Created = CampaignServices.LocalDateTime;
                item.IsImportant = isImportant;
                item.IsError = isError;
                lock (StatusItems)
                {
                    StatusItems.Insert(0, item);
                    if (StatusItems.Count > 300)
                    {
                        StatusItems.Remove(StatusItems.Last());
                    }
                }
                AddStatusInfo(text, isImportant);
            });
        }

        /// <summary>
        /// Feature flags derived from the module list; most have setters that raise change
        /// notifications, and UpdateModuleStatus writes them all.
        /// </summary>
        [Serializable]
        public class ModuleStatus : PropertyNotifier
        {
            private bool _friendsAssistantActive;
            public bool FriendsAssistantActive
            {
                get { return _friendsAssistantActive; }
                set { _friendsAssistantActive = value; RaisePropertyChanged(); }
            }

            private bool _extendedMultiAccountActive;
            public bool ExtendedMultiAccountActive
            {
                get { return _extendedMultiAccountActive; }
                set { _extendedMultiAccountActive = value; RaisePropertyChanged(); }
            }
            
            private bool _extendedMultiAccountExActive;
            public bool ExtendedMultiAccountExActive
            {
                get { return _extendedMultiAccountExActive; }
                set { _extendedMultiAccountExActive = value; RaisePropertyChanged(); }
            }

            /// <summary>
            /// Fixed to true, so no module is needed for it.
            /// </summary>
            public bool ClickableImagePost { get { return true; } }

            private bool _flickrExtractionActive;
            public bool FlickrExtractionActive
            {
                get { return _flickrExtractionActive; }
                set { _flickrExtractionActive = value; RaisePropertyChanged(); }
            }

            private bool _piAutoCommentActive;
            public bool PiAutoCommentActive
            {
                get { return _piAutoCommentActive; }
                set { _piAutoCommentActive = value; RaisePropertyChanged(); }
            }

            private bool _piAutoBoardActive;
            public bool PiAutoBaordActive
            {
                get { return _piAutoBoardActive; }
                set { _piAutoBoardActive = value; RaisePropertyChanged(); }
            }
            private bool _contactMembers;
            public bool ContactMembersActive
            {
                get { return _contactMembers; }
                set { _contactMembers = value; RaisePropertyChanged(); }
            }

            private bool _randomActions;
            public bool RandomActionsActive
            {
                get { return _randomActions; }
                set { _randomActions = value; RaisePropertyChanged(); }
            }

            private bool postUniqueImagesActive;
            public bool PostUniqueImagesActive
            {
                get { return postUniqueImagesActive; }
                set { postUniqueImagesActive = value; RaisePropertyChanged(); }
            }

            /// <summary>
            /// Re-raises change notifications for these flags without altering their values.
            /// </summary>
            public void RefreshStatuses()
            {
                this.RaisePropertyChanged("FriendsAssistantActive");
                this.RaisePropertyChanged("ExtendedMultiAccountActive");
                this.RaisePropertyChanged("FlickrExtractionActive");
                this.RaisePropertyChanged("PiAutoCommentActive");
                this.RaisePropertyChanged("ContactMembersActive");
                this.RaisePropertyChanged("RandomActionsActive");
                this.RaisePropertyChanged("ExtendedMultiAccountExActive");
            }

            /// <summary>
            /// Base of 2 accounts, plus 8 for the first extension and 15 for the second: neither
            /// gives 2, first only 10, second only 17, both 25.
            /// </summary>
            public int GetAccountLimit()
            {
                int limit = 2;
                if (ExtendedMultiAccountActive)
                {
                    limit = limit + 8;
                }
                if (ExtendedMultiAccountExActive)
                {
                    limit = limit + 15;
                }
                return limit;
            }
        }
      
        ObservableRangeCollection<Module> _moduleList;
        public virtual ObservableRangeCollection<Module> ModuleList
        {
            get
            {
                if (_moduleList == null)
                {
                    _moduleList = new ObservableRangeCollection<Module>();
                }

                return _moduleList;
            }
            set
            {
                _moduleList = value;
            }
        }        

        /// <summary>
        /// Replaces the whole list and then recomputes every flag; an empty sequence turns all
        /// flags off unless dev mode is on.
        /// </summary>
        public void UpdateModules(IEnumerable<Module> modules)
        {
            ModuleList.Clear();

            foreach (var module in modules)
            {
                ModuleList.Add(module);
            }
            UpdateModuleStatus();
        }



        /// <summary>
        /// Fresh list on every read, taken without a lock; each check in UpdateModuleStatus gets
        /// its own copy.
        /// </summary>
        protected List<Module> ModuleListCopy
        {
            get
            {
                return ModuleList.ToList();
            }
        }

        /// <summary>
        /// In dev mode every flag is set to true without consulting modules; otherwise each flag
        /// comes from the matching CampaignServices check on the current module list.
        /// </summary>
        public void UpdateModuleStatus()
        {
            ModulesStatus.ExtendedMultiAccountActive = ClientConstants.IsDevMode ||
                                                        CampaignServices.HasMultiAccountExtendedModule(ModuleListCopy);

            ModulesStatus.ExtendedMultiAccountExActive = ClientConstants.IsDevMode ||
                                                        CampaignServices.HasExtendedAccountsV2(ModuleListCopy);

            ModulesStatus.FriendsAssistantActive = ClientConstants.IsDevMode ||
                                                    CampaignServices.HasFriendsAssistantModule(ModuleListCopy);

            ModulesStatus.FlickrExtractionActive = ClientConstants.IsDevMode ||
                                                    CampaignServices.HasFlickrExtractionModule(ModuleListCopy);

            ModulesStatus.PiAutoCommentActive = ClientConstants.IsDevMode ||
                                                    CampaignServices.HasPiAutoCommentModule(ModuleListCopy);

            this.ModulesStatus.ContactMembersActive = ClientConstants.IsDevMode ||
                                                    CampaignServices.HasContactMembers(ModuleListCopy);

            this.ModulesStatus.RandomActionsActive = ClientConstants.IsDevMode ||
                                                    CampaignServices.HasRandomActions(ModuleListCopy);

            this.ModulesStatus.PiAutoBaordActive = ClientConstants.IsDevMode ||
                                                    CampaignServices.HasAutoBoards(ModuleListCopy);

            this.ModulesStatus.PostUniqueImagesActive = ClientConstants.IsDevMode ||
                                                    CampaignServices.HasPostUniqueImages(ModuleListCopy);
        }

        private ModuleStatus _moduleStatus;
        
        public ModuleStatus ModulesStatus
        {
            get { return _moduleStatus; }
            set { _moduleStatus = value; }
        }

      
        /// <summary>
        /// Depends on login alone, so it stays true while IsConnectedToServer is false.
        /// </summary>
        public bool ShouldCommunicateWithTheServer()
        {
            return IsLoggedIn;
        }
           
        public void SetIsConnectedToServer()
        {
            IsConnectedToServer = true;
        }

        /// <summary>
        /// Dev mode always reports a connection regardless of the stored value; the setter also
        /// raises CanDoProcessing because that property is derived from this one.
        /// </summary>
        public bool IsConnectedToServer
        {
            get
            {
                if (ClientConstants.IsDevMode)
                    return true;
                else
                {
                    return _isConnectedToServer;
                }
            }
            set
            {
                _isConnectedToServer = value;
                RaisePropertyChanged();
                RaisePropertyChanged("CanDoProcessing");
            }
        }

        /// <summary>
        /// Same dev-mode override and derived-property notification as IsConnectedToServer.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                if (ClientConstants.IsDevMode)
                    return true;
                else
                {
                    return _isLoggedIn;
                }
            }
            set
            {
                _isLoggedIn = value;
                RaisePropertyChanged();
                RaisePropertyChanged("CanDoProcessing");
            }
        }

        bool _isConnectedToServer;
        bool _isLoggedIn;

        /// <summary>
        /// Clearing IsLoggedIn also notifies CanDoProcessing; the login status text is set to the
        /// localized server-disconnect message.
        /// </summary>
        public void ForceLogOff()
        {
            IsLoggedIn = false;
            LoginStatus = Properties.Localizations.Login_ServerDisconnect;
        }

        public void SetIsNotConnectedToServer()
        {
            IsConnectedToServer = false;          
        }

        public void SetIsLoggedIn()
        {
            IsLoggedIn = true;         
        }
    }
}
