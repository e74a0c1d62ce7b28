/*
 * Persists the profile, accounts and per-campaign post stores as BinaryFormatter files under
 * CampaignData, each named from a key by GetSaveFileFinalPath. Data is loaded lazily and kept in
 * memory caches: Profile first, then Accounts from the profile's reference list, then each
 * campaign's post stores on first request. Save(bool) walks every cached object and hands it to
 * Save<T>. Save<T> skips unchanged content by hash, writes a temp file, copies it into the backup
 * slot chosen by SaveCounter and then replaces the main file. Load<T> reads the main file and
 * falls back to each backup in turn, and Delete removes the main file and all backups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MassPlanner.Domain;
using MassPlanner.Domain.Base;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Common.DTO;
using MassPlanner.DTO.Services;
using ProtoBuf.Meta;
using ServiceStack.Text;
using ProtoBuf;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace MassPlanner.Service
{
    public class ModelStorageService
    {
        #region constants

        /// <summary>
        /// Format for a stored file's path: the key "profile" gives "CampaignData/profile", and
        /// backups add "_backup0" or "_backup1" to that.
        /// </summary>
        public const string StorageFilePathFormat = CampaignStorageFolder + "/{0}";

        public const string CampaignStorageFolder = "CampaignData";

        public const string CampaignImagesFolder = "CampaignImageData";

        public const string ProfileStorageName = "profile";

        /// <summary>
        /// Number of backup slots per file; Load, Delete and IncrementBackupSaveCounter all use
        /// slots 0 to MAX_BACKUP_LIMIT - 1.
        /// </summary>
        const int MAX_BACKUP_LIMIT = 2;

        #endregion

        #region fields

        /// <summary>
        /// Guards the lazy load in the Profile getter.
        /// </summary>
        private object profileSync = new object();

        /// <summary>
        /// Held for a whole Save(bool) pass, so two passes never write files at the same time.
        /// </summary>
        private object saveSync = new object();

        /// <summary>
        /// Last saved content hash per storage key; Save&lt;T&gt; skips a write when the new
        /// serialized bytes hash to the same value. A key seen for the first time starts at 0.
        /// </summary>
        private Dictionary<string, int> fileSaveHashes = new Dictionary<string, int>();

        private Profile _profile;

        private ObservableRangeCollection<Account> _accounts;

        #endregion

        #region ctor

        public ModelStorageService()
        {
            // The folder is relative to the working directory, and every path built by
            // GetSaveFileFinalPath lies inside it.
            Directory.CreateDirectory(ModelStorageService.CampaignStorageFolder);
        }

        #endregion

        #region Methods

        public Account AddAccount(string name, Platform platform)
        {
            var newAccount = Account.NewAccount(name, platform);
            // Locks on the collection itself, the same object RemoveAccount locks, so the profile
            // list and the collection change together.
            lock (Accounts)
            {
                // LoadAccountsFromProfile reads the profile's reference list at the next start, so
                // without this entry the account would not be reloaded.
                Profile.AccountReferenceList.Add(newAccount.UniqueName);
                Accounts.Add(newAccount);
            }
            return newAccount;
        }

        public void RemoveAccount(Account account)
        {
            lock (Accounts)
            {
                Accounts.Remove(account);
                // Removes the account's main file and both backups before its reference is dropped
                // from the profile.
                this.Delete(account.UniqueName);
                Profile.AccountReferenceList.Remove(account.UniqueName);
            }
        }

        /// <summary>
        /// Set by a quick save so that a slow save already in progress stops early and lets it
        /// through.
        /// </summary>
        bool quickSaveRequested;
        public void Save(bool quickSave)
        {
            if (quickSave)
            {
                // Set before waiting on saveSync: a slow pass holding the lock checks this flag
                // before each object, then returns and frees the lock for this quick pass.
                quickSaveRequested = true;
            }
            lock (saveSync)
            {
                // Maps storage key to object; keys come from ProfileStorageName, each account's
                // UniqueName and the campaign-based names, and must be distinct because Add is
                // used.
                var allDomainObjects = new Dictionary<string, DomainBase>();
                //profile
                allDomainObjects.Add(ProfileStorageName, Profile);

                //accounts, under the lock that AddAccount and RemoveAccount take
                lock (Accounts)
                {
                    foreach (var account in Accounts)
                    {
                        allDomainObjects.Add(account.UniqueName, account);
                    }
                }

                //active posts
                foreach (var pair in ActivePostsStorage)
                {
                    allDomainObjects.Add(GetActivePostsStorageName(pair.Key), pair.Value);
                }
                //history posts
                foreach (var pair in HistoryPostsStorage)
                {
                    allDomainObjects.Add(GetHistoryPostsStorageName(pair.Key), pair.Value);
                }

                foreach (var pair in allDomainObjects)
                {
                    // A slow pass abandons its remaining objects once a quick save has asked in;
                    // objects already written stay written.
                    if (!quickSave && quickSaveRequested)
                    {
                        quickSaveRequested = false;
                        return;
                    }
                    if (!quickSave)
                    {
                        // Slow passes pause 50 ms per object, so a profile, two accounts and one
                        // campaign's two post stores take at least 250 ms.
                        System.Threading.Thread.Sleep(50);
                    }
                    Save(pair.Value, pair.Key);
                }

                // Cleared after a full pass so the next slow save is not stopped by this one.
                quickSaveRequested = false;
            }
        }
        #endregion

        #region public properties

        public ObservableRangeCollection<Account> Accounts
        {
            get
            {
                if (_accounts == null)
                {
                    _accounts = new ObservableRangeCollection<Account>();
                    // Runs after _accounts is assigned, so the Accounts call inside it returns
                    // this new empty collection instead of recursing.
                    LoadAccountsFromProfile();
                }
                return _accounts;
            }
            set
            {
                _accounts = value;
            }
        }

        void LoadAccountsFromProfile()
        {
            // Only fills an empty collection, so a second call adds no duplicates.
            if (Accounts.Any()) return;
            var accounts = new List<Account>();
            foreach (var accountUniqueName in Profile.AccountReferenceList)
            {
                var account = Load<Account>(accountUniqueName);
                // An account whose files are all missing or unreadable is skipped, and its name
                // stays in the profile's reference list.
                if (account == null) continue;
                accounts.Add(account);
            }
            Accounts.AddRange(accounts);
        }

        /// <summary>
        /// Cache of each campaign's queued posts, keyed by campaign id; Save(bool) writes every
        /// entry.
        /// </summary>
        private System.Collections.Generic.Dictionary<Guid, PostsStorage> _activePostsStorage;
        public System.Collections.Generic.Dictionary<Guid, PostsStorage> ActivePostsStorage
        {
            get
            {
                if (_activePostsStorage == null)
                {
                    _activePostsStorage = new Dictionary<Guid, PostsStorage>();
                }

                return _activePostsStorage;
            }
            set
            {
                _activePostsStorage = value;
            }
        }

        /// <summary>
        /// Cache of each campaign's past posts, following the same rules as ActivePostsStorage.
        /// </summary>
        private System.Collections.Generic.Dictionary<Guid, PostsStorage> _historyPostsStorage;
        public System.Collections.Generic.Dictionary<Guid, PostsStorage> HistoryPostsStorage
        {
            get
            {
                if (_historyPostsStorage == null)
                {
                    _historyPostsStorage = new Dictionary<Guid, PostsStorage>();
                }

                return _historyPostsStorage;
            }
            set
            {
                _historyPostsStorage = value;
            }

        }
        public RuntimeStatus Runtime
        {
            get { return Profile.RuntimeStatus; }
        }

        /// <summary>
        /// Loaded on first use from the "profile" file or its backups, or created empty if none can
        /// be read.
        /// </summary>
        public Profile Profile
        {
            get
            {
                if (_profile == null)
                {
                    bool gotLock = false;
                    try
                    {
                        // Monitor.Enter with a ref flag lets the finally block release the lock
                        // only if it was actually taken.
                        Monitor.Enter(profileSync, ref gotLock);
                        // Checked again under the lock, so a profile another thread loaded meanwhile
                        // is kept.
                        if (_profile == null) _profile = Load<Profile>(ProfileStorageName);
                        if (_profile == null)
                        {
                            _profile = new Profile();
                        }
                        return _profile;
                    }
                    finally
                    {
                        if (gotLock) Monitor.Exit(profileSync);
                    }
                }
                else
                {
                    return _profile;
                }
            }
            set
            {
                _profile = value;
            }
        }

        /// <summary>
        /// Storage key for a campaign's queued posts: "activePosts_" followed by the Guid in its
        /// default hyphenated form.
        /// </summary>
        private string GetActivePostsStorageName(Guid campaignId)
        {
            return "activePosts_" + campaignId;
        }

        private string GetHistoryPostsStorageName(Guid campaignId)
        {
            return "historyPosts_" + campaignId;
        }

        public string GetSaveFileFinalPath(string fileName)
        {
            return string.Format(ModelStorageService.StorageFilePathFormat, fileName);
        }

        /// <summary>
        /// Tries the main file and then each backup in order: i = -1 gives the main path, 0 and 1
        /// give "_backup0" and "_backup1". The first file that exists and deserializes wins, and a
        /// read error is logged before the next one is tried. Returns null when none succeed.
        /// </summary>
        T Load<T>(string fileName) where T : class
        {
            string fileFinalName = GetSaveFileFinalPath(fileName);

            BinaryFormatter bf = new BinaryFormatter();
            for (int i = -1; i < ModelStorageService.MAX_BACKUP_LIMIT; i++)
            {
                var finalFilePath = fileFinalName;
                if (i >= 0)
                {
                    finalFilePath += "_backup" + i;
                }
                try
                {
                    if (File.Exists(finalFilePath))
                    {
                        using (FileStream fstream = File.OpenRead(finalFilePath))
                        {
                            return (T)bf.Deserialize(fstream); ;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CampaignServices.LogException(ex, "Load");
                    continue;
                }
            }
            return null;
        }

        /// <summary>
        /// Backup slot the next Save&lt;T&gt; writes into, cycled by IncrementBackupSaveCounter.
        /// </summary>
        private int _saveCounter;

        public int SaveCounter
        {
            get { return _saveCounter; }
            set { _saveCounter = value; }
        }

        /// <summary>
        /// Deletes the main file and every backup slot; a failure is logged and stops the remaining
        /// deletions.
        /// </summary>
        void Delete(string fileName)
        {
            var fileFinalName = GetSaveFileFinalPath(fileName);

            try
            {
                for (var i = -1; i < ModelStorageService.MAX_BACKUP_LIMIT; i++)
                {
                    var finalFilePath = fileFinalName;
                    if (i >= 0)
                    {
                        finalFilePath += "_backup" + i;
                    }
                    if (File.Exists(finalFilePath))
                    {
                        File.Delete(finalFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "Delete " + fileFinalName);
            }
        }

        /// <summary>
        /// Registers t's class chain with protobuf-net's default model unless t is already known to
        /// it.
        /// </summary>
        private void PopulateTypes(Type t)
        {
            foreach (object o in RuntimeTypeModel.Default.GetTypes())
            {
                MetaType mt = o as MetaType;
                if (null != mt)
                {
                    if (mt.Type == t)
                        return;
                }
            }

            Type baseT = typeof(object);
            List<Type> l = new List<Type>();
            do
            {
                // Inserting at the front builds the chain base-first, e.g. for C : B : A the list
                // ends as A, B, C, with object left out.
                l.Insert(0, t);
                t = t.BaseType;
            }
            while (null != t && baseT != t);

            // Only chains containing a generic type are registered: each type is added with the
            // next one as its subtype, using field numbers from 100 upwards.
            if (l.Any(gt => gt.IsGenericType))
            {
                int index = 100;
                for (int i = 0; i < l.Count - 1; i++)
                {
                    Type @base = l[i];
                    MetaType baseMetaType = RuntimeTypeModel.Default.Add(@base, true);
                    baseMetaType.AddSubType(index++, l[i + 1]);
                }
            }
        }

        /// <summary>
        /// Serializes data in memory and returns early if its hash matches the last one saved under
        /// fileName. Otherwise it writes the bytes to a "_temp" file, with up to three attempts. On
        /// success the temp file is copied into backup slot SaveCounter and then moved over the
        /// main file, so a failed write leaves the previous main file in place. Errors are logged,
        /// not thrown.
        /// </summary>
        void Save<T>(T data, string fileName)
        {
            if (!fileSaveHashes.ContainsKey(fileName))
                fileSaveHashes.Add(fileName, 0);

            var fileFinalName = GetSaveFileFinalPath(fileName);


            try
            {
                var bf = new BinaryFormatter();

                var tempFileName = fileFinalName + "_temp";
                var count = 0;
                bool success = false;
                while (true)
                {
                    count++;
                    try
                    {
                        var stream = new MemoryStream();
                        bf.Serialize(stream, data);

                        var dataHashCode = CampaignServices.ComputeHash(stream.ToArray());
                        var fileHashCode = fileSaveHashes[fileName];
                        // Unchanged content: no file is touched and the backup slot is left as it
                        // is.
                        if (dataHashCode == fileHashCode)
                        {
                            return;
                        }

                        stream.Position = 0;
                        using (FileStream f = File.Create(tempFileName))
                        {
                            stream.CopyTo(f);
                        }

                        // The hash is recorded only after the temp file was written, so a failed
                        // attempt is retried on the next save.
                        fileSaveHashes[fileName] = dataHashCode;

                        success = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        CampaignServices.LogException(ex, "Save Retry " + count);
                    }

                    // Gives up after the third failed attempt, leaving success false so no files
                    // are replaced.
                    if (count == 3)
                    {
                        break;
                    }
                }

                if (success)
                {
                    // With SaveCounter 1 and key "profile" this writes
                    // "CampaignData/profile_backup1", replacing that slot's older copy.
                    var backupFileName = fileFinalName + "_backup" + SaveCounter;
                    if (File.Exists(backupFileName)) File.Delete(backupFileName);
                    File.Copy(tempFileName, backupFileName);

                    // File.Move throws if the target exists, hence the delete first.
                    if (File.Exists(fileFinalName)) File.Delete(fileFinalName);
                    File.Move(tempFileName, fileFinalName);
                }
            }
            catch (Exception ex)
            {
                // The files were not replaced, so the recorded hash is dropped and the next save
                // writes again.
                fileSaveHashes[fileName] = 0;
                CampaignServices.LogException(ex, "Save End " + fileFinalName);
            }
        }

        public void Initialise()
        {
            // Reading Profile forces the profile to load from disk now rather than on first use.
            var s = Profile.ToString();
        }

        public void IncrementBackupSaveCounter()
        {
            // Cycles 0, 1, 0, ... so successive saves alternate between the two backup slots.
            SaveCounter += 1;
            if (SaveCounter >= MAX_BACKUP_LIMIT)
            {
                SaveCounter = 0;
            }
        }

        public Account GetAccount(Guid accountId)
        {
            return this.Accounts.FirstOrDefault(x => x.Id == accountId);
        }

        public Account GetAccount(string accountUniqueName)
        {
            return this.Accounts.FirstOrDefault(x => x.UniqueName == accountUniqueName);
        }

        public void UpdateUserProfile(UserDTO userDto)
        {
            this.Profile.UpdateProfile(userDto);
        }

        #region post database methods

        /// <summary>
        /// Returns the cached store, loading it from disk on first request or creating an empty
        /// one; once cached, it is included in every Save.
        /// </summary>
        public PostsStorage GetPostStorage(Guid campaignId)
        {
            if (!ActivePostsStorage.ContainsKey(campaignId))
            {
                var model = Load<PostsStorage>(GetActivePostsStorageName(campaignId));
                if (model == null)
                {
                    model = new PostsStorage();
                }
                ActivePostsStorage.Add(campaignId, model);
            }
            return ActivePostsStorage[campaignId];
        }

        public PostsStorage GetHistoryPostStorage(Guid campaignId)
        {
            if (!HistoryPostsStorage.ContainsKey(campaignId))
            {
                var model = Load<PostsStorage>(GetHistoryPostsStorageName(campaignId));
                if (model == null)
                {
                    model = new PostsStorage();
                }
                HistoryPostsStorage.Add(campaignId, model);
            }
            return HistoryPostsStorage[campaignId];
        }

        public void DeleteCampaignStorage(Domain.Campaign campaign)
        {
            // Dropped from the caches first so the next Save does not write the files back after
            // they are deleted.
            this.ActivePostsStorage.Remove(campaign.Id);
            this.HistoryPostsStorage.Remove(campaign.Id);
            Delete(GetHistoryPostsStorageName(campaign.Id));
            Delete(GetActivePostsStorageName(campaign.Id));
        }

        #endregion
        #endregion

    }
}
