/*
 * Checks how a DestinationList tracks selections over two accounts: Facebook with two groups and a
 * page, and Twitter with neither. The constructor registers a ModelStorageService holding both
 * accounts in the container and fills Facebook's groups and pages. It then syncs the list's
 * account wrappers and each account's groups and pages, in that order. Tests select or deselect
 * wrappers, resync accounts or groups, then read the list's totals, its selected accounts and the
 * account's wrapper dictionaries.
 */
using System;
using System.Linq;
using MassPlanner.Domain;
using MassPlanner.Domain.Base;
using MassPlanner.DTO.Services;
using MassPlanner.Service;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// Destination lists: selecting accounts, groups, pages and walls moves the counts and the selected accounts.
    /// </summary>
    public class DestinationListTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets new accounts, a new list and its
        /// own storage folder.
        /// </summary>
        private readonly TempWorkingStorage folder = new TempWorkingStorage();
        private readonly Account facebook = Account.NewAccount("Alice", Platform.Facebook);
        private readonly Account twitter = Account.NewAccount("Bob", Platform.Twitter);
        private readonly DestinationList destList = DestinationList.NewDestList("Food");

        /// <summary>
        /// Builds the list as TopViewModel.AddDestList does, over two stored accounts; the wrappers
        /// find their accounts through the container's ModelStorageService.
        /// </summary>
        public DestinationListTests()
        {
            var storage = new ModelStorageService { Accounts = new ObservableRangeCollection<Account> { facebook, twitter } };
            IOCProvider.Instance.Register(x => x.For<ModelStorageService>().Use(storage));
            // Groups and pages go onto the account before the list is synced, so SynchronizeGroups
            // and SynchronizePages find them there.
            facebook.UpdateGroups(new[] { new Group("Cooks", "g/cooks", 40), new Group("Bakers", "g/bakers", 12) });
            facebook.UpdatePages(new[] { new Page("Kitchen", "p/kitchen") });

            destList.SynchronizeAccounts(storage.Accounts);
            foreach (var account in storage.Accounts)
            {
                destList.SynchronizeGroups(account);
                destList.SynchronizePages(account);
            }
        }

        public void Dispose()
        {
            folder.Dispose();
        }

        private DestinationListAccountWrapper WrapperOf(Account account)
        {
            // Single fails the test if the list holds no wrapper, or more than one, for the
            // account.
            return destList.WrappedAccounts.Single(x => x.AccountId == account.Id);
        }

        [Fact]
        public void SelectingAccountGroupPageAndWall_CountsThemAndSelectsTheAccount()
        {
            var wrapper = WrapperOf(facebook);

            // Index 1 is Bakers; one group, one page and the wall make three destinations on one
            // selected profile.
            wrapper.IsSelected = true;
            wrapper.WrappedGroups[1].IsSelected = true;
            wrapper.WrappedPages[0].IsSelected = true;
            wrapper.WrappedWall.IsSelected = true;

            Assert.Equal(1, destList.NumberOfSelectedSocialProfile);
            Assert.Equal(new[] { 1, 1, 1, 3 }, new[] { destList.TotalSelectedGroups, destList.TotalSelectedPages, destList.TotalSelectedWalls, destList.TotalSelectedDestinations });
            Assert.Equal(new[] { facebook }, destList.GetSelectedAccounts());
        }

        [Fact]
        public void DeselectedAccount_NoLongerCountsItsDestinations()
        {
            var wrapper = WrapperOf(facebook);
            wrapper.IsSelected = true;
            wrapper.WrappedGroups[0].IsSelected = true;
            wrapper.WrappedGroups[1].IsSelected = true;

            // Deselecting the account removes its destinations from the list totals, yet the
            // wrapper keeps its own count of two selected groups.
            wrapper.IsSelected = false;

            Assert.Equal(0, destList.NumberOfSelectedSocialProfile);
            Assert.Equal(0, destList.TotalSelectedDestinations);
            Assert.Empty(destList.GetSelectedAccounts());
            Assert.Equal(2, wrapper.NumberOfSelectedGroups);
        }

        [Fact]
        public void SelectedAccountLeavingTheAccounts_IsNoLongerCounted()
        {
            WrapperOf(facebook).IsSelected = true;
            WrapperOf(twitter).IsSelected = true;

            // Resyncing with only Twitter leaves one selected profile, so the selected Facebook
            // account no longer counts.
            destList.SynchronizeAccounts(new[] { twitter });

            Assert.Equal(1, destList.NumberOfSelectedSocialProfile);
        }

        [Fact]
        public void GroupGoneFromAccount_IsDeselectedAndUncounted()
        {
            var wrapper = WrapperOf(facebook);
            wrapper.IsSelected = true;
            wrapper.WrappedGroups.Single(x => x.Link == "g/cooks").IsSelected = true;

            // The account loses g/cooks before the list is resynced; the wrapper for the gone
            // group disappears, and its selection and counts go with it.
            facebook.UpdateGroups(new[] { new Group("Bakers", "g/bakers", 12) });
            destList.SynchronizeGroups(facebook);

            Assert.Equal(new[] { "g/bakers" }, wrapper.WrappedGroups.Select(x => x.Link));
            Assert.Equal(0, wrapper.NumberOfSelectedGroups);
            Assert.Equal(0, destList.TotalSelectedGroups);
        }

        [Fact]
        public void DeleteDestinationWrappers_RemovesOnlyTheWrappersOfThatAccountWrapper()
        {
            var otherList = DestinationList.NewDestList("Other");
            otherList.SynchronizeAccounts(new[] { facebook });
            otherList.SynchronizeGroups(facebook);
            var wrapper = WrapperOf(facebook);
            wrapper.WrappedWall.IsSelected = true;

            // Each wrapper id of this list is passed in turn; the account's three dictionaries are
            // keyed by wrapper id, so the other list's wrappers stay and still show both groups.
            foreach (var accountWrapper in destList.WrappedAccounts) facebook.DeleteDestinationWrappers(accountWrapper.Id);

            Assert.False(facebook.DestinationWrapperDictionaryGroups.ContainsKey(wrapper.Id));
            Assert.False(facebook.DestinationWrapperDictionaryPages.ContainsKey(wrapper.Id));
            Assert.False(facebook.DestinationWrapperDictionaryWalls.ContainsKey(wrapper.Id));
            Assert.Equal(2, otherList.WrappedAccounts.Single().WrappedGroups.Count);
        }
    }
}
