/*
 * Round-trips ModelStorageService through disk: each test saves with one instance, then builds a
 * fresh instance that loads from the same CampaignData folder, and compares the two. The tests
 * check that accounts, groups and destination lists survive a save, that damaged profile files
 * fall back to backups, and that a removed account leaves no files. Each test runs in its own
 * temporary working folder, which is deleted when the test is disposed.
 */
using System;
using System.IO;
using System.Linq;
using MassPlanner.Domain;
using MassPlanner.DTO.Services;
using MassPlanner.Service;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// Storage: the profile and accounts saved under CampaignData and loaded back, with backups.
    /// </summary>
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty folder; it
        /// must exist before any storage is created, because CampaignStorageFolder is relative to
        /// the working directory.
        /// </summary>
        private readonly TempWorkingStorage folder = new TempWorkingStorage();

        public void Dispose()
        {
            folder.Dispose();
        }

        private ModelStorageService NewRegisteredStorage()
        {
            var storage = new ModelStorageService();
            // Each call registers its own instance, replacing the previous one, so later lookups
            // get the newest storage rather than the one that saved.
            IOCProvider.Instance.Register(x => x.For<ModelStorageService>().Use(storage));
            storage.Initialise();
            return storage;
        }

        private static string StoredFile(string name)
        {
            return Path.Combine(ModelStorageService.CampaignStorageFolder, name);
        }

        /// <summary>
        /// Campaigns and posts are left out: under Mono the formatter cannot reflect over their
        /// image registry and posts (members typed with WPF's BitmapImage).
        /// </summary>
        [Fact]
        public void SavedProfile_IsLoadedBackByNewInstance()
        {
            var storage = NewRegisteredStorage();
            var account = storage.AddAccount("Alice", Platform.Facebook);
            account.UpdateGroups(new[] { new Group("Cooks", "https://example.com/g/cooks", 40) });
            var destList = storage.Profile.AddNewDestinationList("Food");
            // Links the list to Alice's account; the check on AccountId below depends on this.
            destList.SynchronizeAccounts(storage.Accounts);

            storage.Save(true);
            // Nothing is shared in memory with the first instance, so every value asserted below
            // has to come from the saved files.
            var loaded = NewRegisteredStorage();

            var loadedAccount = loaded.GetAccount(account.UniqueName);
            Assert.Equal("Alice", loadedAccount.Name);
            Assert.Equal("https://example.com/g/cooks", loadedAccount.GroupList.Single().Link);
            var loadedList = loaded.Profile.DestinationList.Single();
            Assert.Equal("Food", loadedList.Name);
            Assert.Equal(account.Id, loadedList.WrappedAccounts.Single().AccountId);
        }

        /// <summary>
        /// Two saves in alternate backup slots ("first" in _backup0, "second" in _backup1 and the
        /// main file); the damaged files are replaced by garbage.
        /// </summary>
        [Theory]
        [InlineData(new[] { "profile" }, "first")]
        [InlineData(new[] { "profile", "profile_backup0" }, "second")]
        [InlineData(new[] { "profile", "profile_backup0", "profile_backup1" }, null)]
        public void DamagedFiles_FallBackToNextReadableBackup(string[] damaged, string expectedEmail)
        {
            var storage = NewRegisteredStorage();
            storage.Profile.Email = "first";
            storage.Save(true);
            storage.IncrementBackupSaveCounter();
            storage.Profile.Email = "second";
            storage.Save(true);
            // A finished save must leave no profile_temp file in the folder.
            Assert.False(File.Exists(StoredFile("profile_temp")));

            foreach (var name in damaged)
            {
                File.WriteAllText(StoredFile(name), "not a profile");
            }
            var loaded = NewRegisteredStorage();

            // Loading tries the main file, then _backup0, then _backup1: with only the main file
            // damaged it reads "first"; with _backup0 also damaged it reads "second"; with all
            // three damaged the profile is new, so Email is null.
            Assert.Equal(expectedEmail, loaded.Profile.Email);
        }

        [Fact]
        public void RemovedAccount_IsNotLoadedBack()
        {
            var storage = NewRegisteredStorage();
            var kept = storage.AddAccount("Kept", Platform.Twitter);
            var removed = storage.AddAccount("Removed", Platform.Pinterest);
            storage.Save(true);

            storage.RemoveAccount(removed);
            storage.Save(true);
            var loaded = NewRegisteredStorage();

            Assert.Equal(new[] { kept.UniqueName }, loaded.Accounts.Select(x => x.UniqueName));
            // Every file whose name starts with the removed account's UniqueName must be deleted,
            // not just left out when loading.
            Assert.Empty(Directory.GetFiles(ModelStorageService.CampaignStorageFolder, removed.UniqueName + "*"));
        }
    }
}
