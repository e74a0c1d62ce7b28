/*
 * Holds one social account's login details, proxy settings, status and the groups and pages synced
 * from it, and counts publishing failures per destination. Credentials are stored Base64-encoded
 * and decoded on every read. Changing the email, the password or the login mode resets the status
 * to Invalid, and every status change recomputes IsActive. A platform endpoint object, resolved
 * lazily from Platform, decides which destination kinds exist. Selection wrappers for destinations
 * sit in three dictionaries keyed by Guid. When a group or page fails five times, its selected
 * wrappers are cleared and the profile is notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using MassPlanner.Domain.AccountEp;
using MassPlanner.DTO.Services;
using MassPlanner.Domain.Base;
using MassPlanner.Properties;
using MassPlanner.Service;
using MassPlanner.ViewModel;
using ProtoBuf;


namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class Account : DomainBase
    {
        public const string TimeStorageConstantGroupSync = "TimeStorageConstantGroupSync";
        /// <summary>
        /// Key under which SetTemporaryErrorStatus records the moment the account entered
        /// NoInternetConnection.
        /// </summary>
        public const string TimeStorageConstantTempInternet = "TimeStorageConstantTempInternet";
        private Platform _platform;
        private string _uniqueName;
        private ObservableRangeCollection<Group> _groupList;
        private ObservableRangeCollection<Page> _pageList;

        private string _proxyPwd;
        private string _proxyUsername;
        private string _proxyUrl;
        private bool _useSOCKSProxy;
        private AccountStatus _accountStatus;
        /// <summary>
        /// Cached endpoint for this account's platform; see AccountEp.
        /// </summary>
        private IAccountEp _accountEp;
        private string _email;
        private string _password;
        private DateTime _loginNextRetryTime;
        private Dictionary<Guid, ObservableRangeCollection<DestinationWrapper<Page>>> _destinationWrapperDictionaryPages;
        private Dictionary<Guid, ObservableRangeCollection<DestinationWrapper<Wall>>> _destinationWrapperDictionaryWalls;
        private Dictionary<Guid, ObservableRangeCollection<DestinationWrapper<Group>>> _destinationWrapperDictionaryGroups;
        private Wall _wallDestination;
        private bool _isActive;
        private string _accountStatusTextComplementary;
        private bool _isPasswordProtected;
        private bool _isEmailProtected;
        /// <summary>
        /// Status saved by SetTemporaryErrorStatus so that RestoreStatus can put it back.
        /// </summary>
        private AccountStatus _oldStatus;
        private bool _useManualLogin;

        /// <summary>
        /// Every account, including NullAccount, starts as Invalid. The protected flags are set to
        /// true because the setters always store encoded values.
        /// </summary>
        public Account()
        {
            SetInvalidStatus();
            IsPasswordProtected = true;
            IsEmailProtected = true;
        }

        /// <summary>
        /// Picks the explanatory text by login mode, so manual-login accounts get their own Invalid
        /// message.
        /// </summary>
        private void SetInvalidStatus()
        {
            this.AccountStatus = AccountStatus.Invalid;
            if (!UseManualLogin)
            {
                AccountStatusTextComplementary = Localizations.AccountStatusInfo_Invalid;
            }
            else
            {
                AccountStatusTextComplementary = Localizations.AccountStatusInfo_InvalidManual;
            }
        }

        public Platform Platform
        {
            get { return _platform; }
            set
            {
                _platform = value;
                RaisePropertyChanged();
            }
        }

        public string UniqueName
        {
            get { return _uniqueName; }
            set
            {
                _uniqueName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Created on first read from AccountEp.WallLink, so Platform must already be set. The wall
        /// keeps that link even if the platform changes later.
        /// </summary>
        public Wall WallDestination
        {
            get
            {
                if (_wallDestination == null)
                {
                    _wallDestination = new Wall("Wall", AccountEp.WallLink);
                }
                return _wallDestination;
            }
            set
            {
                _wallDestination = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Change notifications for the two counts come only from UpdatePages and UpdateGroups.
        /// </summary>
        public int PageListCount
        {
            get
            {
                return PageList.Count;
            }
        }

        public int GroupListCount
        {
            get
            {
                return GroupList.Count;
            }
        }

        /// <summary>
        /// Never null because it is created on first read. Assigning a new list raises no
        /// notification, so the counts and DestinationStatsText are not refreshed.
        /// </summary>
        public ObservableRangeCollection<Group> GroupList
        {
            get
            {
                if (_groupList == null)
                    _groupList = new ObservableRangeCollection<Group>();
                return _groupList;
            }
            set { _groupList = value; }
        }

        public ObservableRangeCollection<Page> PageList
        {
            get
            {
                if (_pageList == null)
                    _pageList = new ObservableRangeCollection<Page>();
                return _pageList;
            }
            set { _pageList = value; }
        }

        /// <summary>
        /// The unique name is two characters built from code 65 plus rnd.Next(25), followed by two
        /// values from rnd.Next(100). Nothing here checks it against other accounts.
        /// </summary>
        public static Account NewAccount(string name, Platform platform)
        {
            string randomUniqueName = String.Format("{0}{1}{2}{3}",
                                                    (char)(65 + rnd.Next(25)),
                                                    (char)(65 + rnd.Next(25)),
                                                    rnd.Next(100),
                                                    rnd.Next(100));

            return new Account() { Name = name, UniqueName = randomUniqueName, Platform = platform };
        }

        public string ProxyPwd
        {
            get { return _proxyPwd; }
            set
            {
                _proxyPwd = value;
                RaisePropertyChanged();
            }
        }

        public bool UseSOCKSProxy
        {
            get { return _useSOCKSProxy; }
            set
            {
                _useSOCKSProxy = value;
                RaisePropertyChanged();
            }
        }

        public string ProxyUsername
        {
            get { return _proxyUsername; }
            set
            {
                _proxyUsername = value;
                RaisePropertyChanged();
            }
        }

        public string ProxyUrl
        {
            get { return _proxyUrl; }
            set
            {
                _proxyUrl = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Verification is offered only to password-based accounts in one of the three failure
        /// states. Valid, WaitingForInitialization and NoInternetConnection all return false.
        /// </summary>
        public bool CanVerifyAccount
        {
            get { return !this.UseManualLogin && (this.AccountStatus == AccountStatus.InvalidCredentials || this.AccountStatus == AccountStatus.Blocked || this.AccountStatus == AccountStatus.Invalid); }
        }

        /// <summary>
        /// Every assignment re-runs ManageStatus. Any IsActive value set by hand is therefore
        /// overwritten on the next status change.
        /// </summary>
        public AccountStatus AccountStatus
        {
            get { return _accountStatus; }
            set
            {
                _accountStatus = value;
                RaisePropertyChanged();
                RaisePropertyChanged("AccountStatusText");
                RaisePropertyChanged("CanVerifyAccount");
                ManageStatus();
            }
        }

        private void ManageStatus()
        {
            IsActive = this.AccountStatus == AccountStatus.Valid;
        }

        public string AccountStatusText
        {
            // Looks up a resource named after the enum value. ResourceManager returns null when no
            // such resource exists.
            get { return Localizations.ResourceManager.GetString(_accountStatus.ToString()); }
        }

        /// <summary>
        /// A null sync URL from the endpoint means the platform offers no group destinations;
        /// HasPages and HasWall follow the same rule.
        /// </summary>
        public bool HasGroups
        {
            get { return !(AccountEp.GroupSyncUrl == null); }
        }

        public bool HasPages
        {
            get { return !(AccountEp.PagesSyncUrl == null); }
        }

        public bool HasWall
        {
            get { return !(AccountEp.WallLink == null); }
        }

        /// <summary>
        /// Resolved once from the current Platform and cached. Changing Platform afterwards does
        /// not replace it unless the property is set again.
        /// </summary>
        public IAccountEp AccountEp
        {
            get
            {
                if (_accountEp == null)
                {
                    _accountEp = EpResolver.GetAccountEp(this.Platform);
                }
                return _accountEp;
            }
            set
            {
                _accountEp = value;
                RaisePropertyChanged();
            }
        }

        public string PlatformRoot
        {
            get { return Platform.ToString(); }
        }

        /// <summary>
        /// Manual-login accounts can always log in. Others need a non-blank email and password.
        /// </summary>
        public bool CanLogin()
        {
            return UseManualLogin || (!string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Password));
        }

        /// <summary>
        /// A value stored unencoded, with IsEmailProtected false, is encoded in place on the first
        /// read and the flag is set, so the conversion happens only once.
        /// </summary>
        public string Email
        {
            get
            {
                if (!IsEmailProtected)
                {
                    IsEmailProtected = true;
                    _email = CampaignServices.Base64Encode(_email);
                }
                return CampaignServices.Base64Decode(_email);
            }
            set
            {
                // The status is reset to Invalid even when the same address is assigned again.
                _email = CampaignServices.Base64Encode(value);
                RaisePropertyChanged();
                SetInvalidStatus();
            }
        }

        public bool IsEmailProtected
        {
            get { return _isEmailProtected; }
            set { _isEmailProtected = value; }
        }

        public bool IsPasswordProtected
        {
            get { return _isPasswordProtected; }
            set { _isPasswordProtected = value; }
        }
        /// <summary>
        /// Uses the same encode-on-write and migrate-on-first-read scheme as Email.
        /// </summary>
        public string Password
        {
            get
            {
                if (!IsPasswordProtected)
                {
                    IsPasswordProtected = true;
                    _password = CampaignServices.Base64Encode(_password);
                }
                return CampaignServices.Base64Decode(_password);
            }
            set
            {
                _password = CampaignServices.Base64Encode(value);
                SetInvalidStatus();
                RaisePropertyChanged();
            }
        }

        public DateTime LoginNextRetryTime
        {
            get
            {
                return _loginNextRetryTime;
            }
            set
            {
                _loginNextRetryTime = value;
                RaisePropertyChanged();
            }
        }

        public bool ValidAccount()
        {
            return this.AccountStatus == AccountStatus.Valid;
        }

        /// <summary>
        /// Merges the synced groups using Link equality. The counts and stats text are re-announced
        /// only when SynchronizeLists reports new items.
        /// </summary>
        public void UpdateGroups(IEnumerable<Group> newGroups)
        {
            var comp = new GroupEqualityComparer();
            var hasNewItems = LocalServices.SynchronizeLists(newGroups, this.GroupList, comp);
            if (hasNewItems)
            {
                RaisePropertyChanged("DestinationStatsText");
                RaisePropertyChanged("GroupListCount");
            }
        }

        public void UpdatePages(IEnumerable<Page> newPages)
        {
            var comp = new PageEqualityComparer();
            var hasNewItems = LocalServices.SynchronizeLists(newPages, this.PageList, comp);
            if (hasNewItems)
            {
                RaisePropertyChanged("DestinationStatsText");
                RaisePropertyChanged("PageListCount");
            }
        }

        public string DestinationStatsText
        {
            get { return String.Format(Localizations.Account_DestinationsText, PageList.Count, GroupList.Count); }
        }

        /// <summary>
        /// Get-or-create. Repeated calls with one id return the same collection instance, so a
        /// binding to it stays live.
        /// </summary>
        public ObservableRangeCollection<DestinationWrapper<Group>> GetDestinationWrapperCollectionGroups(Guid id)
        {
            if (!DestinationWrapperDictionaryGroups.ContainsKey(id))
            {
                DestinationWrapperDictionaryGroups.Add(id, new ObservableRangeCollection<DestinationWrapper<Group>>());
            }
            return DestinationWrapperDictionaryGroups[id];
        }

        /// <summary>
        /// A missing id is a no-op. The other Remove methods behave the same way.
        /// </summary>
        public void RemoveDestinationWrapperCollectionGroups(Guid id)
        {
            if (!DestinationWrapperDictionaryGroups.ContainsKey(id))
                return;
            DestinationWrapperDictionaryGroups.Remove(id);
        }

        public Dictionary<Guid, ObservableRangeCollection<DestinationWrapper<Group>>> DestinationWrapperDictionaryGroups
        {
            get
            {
                if (_destinationWrapperDictionaryGroups == null)
                {
                    _destinationWrapperDictionaryGroups = new Dictionary<Guid, ObservableRangeCollection<DestinationWrapper<Group>>>();
                }
                return _destinationWrapperDictionaryGroups;
            }
            set { _destinationWrapperDictionaryGroups = value; }
        }

        public ObservableRangeCollection<DestinationWrapper<Page>> GetDestinationWrapperCollectionPages(Guid id)
        {
            if (!DestinationWrapperDictionaryPages.ContainsKey(id))
            {
                DestinationWrapperDictionaryPages.Add(id, new ObservableRangeCollection<DestinationWrapper<Page>>());
            }
            return DestinationWrapperDictionaryPages[id];
        }

        public ObservableRangeCollection<DestinationWrapper<Wall>> GetDestinationWrapperCollectionWalls(Guid id)
        {
            if (!DestinationWrapperDictionaryWalls.ContainsKey(id))
            {
                DestinationWrapperDictionaryWalls.Add(id, new ObservableRangeCollection<DestinationWrapper<Wall>>());
            }
            return DestinationWrapperDictionaryWalls[id];
        }

        public void RemoveDestinationWrapperCollectionPages(Guid id)
        {
            if (!DestinationWrapperDictionaryPages.ContainsKey(id))
                return;
            DestinationWrapperDictionaryPages.Remove(id);
        }

        public void RemoveDestinationWrapperCollectionWalls(Guid id)
        {
            if (!DestinationWrapperDictionaryWalls.ContainsKey(id))
                return;
            DestinationWrapperDictionaryWalls.Remove(id);
        }

        public Dictionary<Guid, ObservableRangeCollection<DestinationWrapper<Page>>> DestinationWrapperDictionaryPages
        {
            get
            {
                if (_destinationWrapperDictionaryPages == null)
                {
                    _destinationWrapperDictionaryPages = new Dictionary<Guid, ObservableRangeCollection<DestinationWrapper<Page>>>();
                }
                return _destinationWrapperDictionaryPages;
            }
            set { _destinationWrapperDictionaryPages = value; }
        }
        public Dictionary<Guid, ObservableRangeCollection<DestinationWrapper<Wall>>> DestinationWrapperDictionaryWalls
        {
            get
            {
                if (_destinationWrapperDictionaryWalls == null)
                {
                    _destinationWrapperDictionaryWalls = new Dictionary<Guid, ObservableRangeCollection<DestinationWrapper<Wall>>>();
                }
                return _destinationWrapperDictionaryWalls;
            }
            set { _destinationWrapperDictionaryWalls = value; }
        }

        /// <summary>
        /// Drops the group, page and wall wrappers stored under one id together.
        /// </summary>
        public void DeleteDestinationWrappers(Guid id)
        {
            RemoveDestinationWrapperCollectionGroups(id);
            RemoveDestinationWrapperCollectionPages(id);
            RemoveDestinationWrapperCollectionWalls(id);
        }

        public string ActivateText
        {
            get
            {
                if (IsActive)
                    return "Stop";
                else
                    return "Activate";
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                RaisePropertyChanged();
                RaisePropertyChanged("ActivateText");
            }
        }

        /// <summary>
        /// Sets the retry time to now and moves the account to WaitingForInitialization, which also
        /// makes IsActive false.
        /// </summary>
        public void VerifyAccount()
        {
            LoginNextRetryTime = CampaignServices.LocalDateTime;
            SetWaitForInitStatus();
        }

        /// <summary>
        /// The field is written before SetInvalidStatus runs, so the Invalid text matches the new
        /// login mode.
        /// </summary>
        public bool UseManualLogin
        {
            get
            {
                return _useManualLogin;
            }
            set
            {
                _useManualLogin = value;
                RaisePropertyChanged();
                SetInvalidStatus();
            }
        }

        public void SetWaitForInitStatus()
        {
            this.AccountStatus = AccountStatus.WaitingForInitialization;
            AccountStatusTextComplementary = Localizations.AccountStatusInfo_WaitingForInit;
        }

        public string AccountStatusTextComplementary
        {
            get
            {
                return _accountStatusTextComplementary;
            }
            set
            {
                _accountStatusTextComplementary = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Unlike SetInvalidStatus, this always uses the non-manual Invalid text, whatever the
        /// login mode.
        /// </summary>
        public void SetCannotLoginStatus()
        {
            AccountStatusTextComplementary = Localizations.AccountStatusInfo_Invalid;
            this.AccountStatus = AccountStatus.Invalid;
        }

        public void SetInvalidCredentialsStatus()
        {
            this.AccountStatus = AccountStatus.InvalidCredentials;
            AccountStatusTextComplementary = Localizations.AccountStatusInfo_InvalidCreds;
        }

        /// <summary>
        /// Through ManageStatus this is the only Set method that makes IsActive true.
        /// </summary>
        public void SetValidStatus()
        {
            this.AccountStatus = AccountStatus.Valid;
            AccountStatusTextComplementary = string.Empty;
        }

        #region Platforms

        public bool IsTwitter
        {
            get { return this.Platform == Platform.Twitter; }
        }

        public bool IsPinterest
        {
            get { return this.Platform == Platform.Pinterest; }
        }

        public bool IsGooglePlus
        {
            get { return this.Platform == Platform.GooglePlus; }
        }

        public bool IsFacebook
        {
            get { return this.Platform == Platform.Facebook; }
        }
        #endregion

        /// <summary>
        /// A second call before RestoreStatus keeps the status saved by the first, so RestoreStatus
        /// still brings that one back.
        /// </summary>
        public void SetTemporaryErrorStatus()
        {
            if (this.AccountStatus != AccountStatus.NoInternetConnection) _oldStatus = this.AccountStatus;
            this.AccountStatus = AccountStatus.NoInternetConnection;
            AccountStatusTextComplementary = Localizations.AccountStatusInfo_NoInternetConnection;
            SetTimeStorage(TimeStorageConstantTempInternet, CampaignServices.LocalDateTime);
        }

        /// <summary>
        /// The explanatory text is cleared rather than restored along with the status.
        /// </summary>
        public void RestoreStatus()
        {
            this.AccountStatus = _oldStatus;
            AccountStatusTextComplementary = string.Empty;
        }

        /// <summary>
        /// A placeholder with Platform.None. It has no credentials, so its status stays Invalid.
        /// </summary>
        public static Account NullAccount()
        {
            return new Account() { Platform = Platform.None };
        }

        /// <summary>
        /// Does nothing when neither GroupList nor PageList holds the destination's link.
        /// </summary>
        public void ResetDestinationReadOnlyCount(Destination destination)
        {
            var targetDest = GetDestination(destination);
            if (targetDest == null)
                return;
            targetDest.ErrorCounter = 0;
        }

        /// <summary>
        /// The counter is not reset here. At 4 a failure makes it 5 and triggers the deselection
        /// and notification, and each later failure repeats them until
        /// ResetDestinationReadOnlyCount is called.
        /// </summary>
        public void IncreaseDestinationReadOnlyCount(Destination destination)
        {
            var targetDest = GetDestination(destination);
            if (targetDest == null)
                return;
            targetDest.ErrorCounter += 1;
            if (targetDest.ErrorCounter < 5)
                return;

            // Only group and page wrappers are cleared; walls are never matched because
            // GetDestination searches only groups and pages. Wrappers are matched with == against
            // the account's own list item.
            foreach (var item in DestinationWrapperDictionaryGroups)
            {
                DestinationWrapper<Group> wrapper = item.Value.FirstOrDefault(x => x.WrappedElement == targetDest);
                if (wrapper != null && wrapper.IsSelected)
                {
                    wrapper.IsSelected = false;
                }
            }

            foreach (var item in DestinationWrapperDictionaryPages)
            {
                DestinationWrapper<Page> wrapper = item.Value.FirstOrDefault(x => x.WrappedElement == targetDest);
                if (wrapper != null && wrapper.IsSelected)
                {
                    wrapper.IsSelected = false;
                }
            }

            // The view model is fetched from the container when this runs, so the container must
            // be set up before any failure is counted.
            var profile = IOCProvider.Instance.Get<TopViewModel>().Profile;
            profile.AddReadOnlyDestinationNotification(this, destination);


        }

        /// <summary>
        /// Matches by Link and searches groups before pages. A link present in both resolves to the
        /// group, and the method returns null when neither list has it.
        /// </summary>
        private Destination GetDestination(Destination destination)
        {
            Destination targetDest;
            targetDest = GroupList.FirstOrDefault(x => x.Link == destination.Link);
            if (targetDest != null)
                return targetDest;

            targetDest = PageList.FirstOrDefault(x => x.Link == destination.Link);
            return targetDest;
        }
    }
}
