/*
 * Holds one named target list: a collection of per-account wrappers plus a running count of
 * selected accounts, both marked for protobuf-net. Each account wrapper gets this list as its
 * notification target, so selecting or deselecting an account calls ItemAdded or ItemRemoved here.
 * Those calls move the counter and raise change events for the localized totals. The group, page
 * and wall totals are not stored; they are summed again over the selected wrappers on every read.
 * The Synchronize methods keep the wrappers in step with the current accounts. The comparers at the
 * end define identity by account id or destination id for that reconciliation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.DTO;
using MassPlanner.DTO.Services;
using MassPlanner.Domain.Base;
using MassPlanner.Properties;
using MassPlanner.Service;
using ProtoBuf;
using GalaSoft.MvvmLight.Command;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class DestinationList : DomainBase, IWrapperNotifications
    {
        /// <summary>
        /// Backing field, created lazily by WrappedAccounts so callers never see null.
        /// </summary>
        private ObservableRangeCollection<DestinationListAccountWrapper> wrappedAccounts;
        /// <summary>
        /// Running count: ItemAdded and ItemRemoved step it by one instead of recounting
        /// WrappedAccounts.
        /// </summary>
        private int _numberOfSelectedSocialProfile;

        public DestinationList()
        {
        }

        [ProtoMember(1)]
        public ObservableRangeCollection<DestinationListAccountWrapper> WrappedAccounts
        {
            get
            {
                return wrappedAccounts ?? (wrappedAccounts = new ObservableRangeCollection<DestinationListAccountWrapper>());
            }
        }
        /// <summary>
        /// Wraps every given account with this list as its notification target, then lets
        /// SynchronizeLists reconcile WrappedAccounts against them by AccountId. As in the group and
        /// page versions, a dropped wrapper is deselected, so ItemRemoved lowers the count.
        /// </summary>
        public void SynchronizeAccounts(IEnumerable<Account> accountList)
        {
            var compare = new DestinationListAccountWrapperEqualityComparer();
            var currentList = accountList.Select(x => new DestinationListAccountWrapper(x.Id, this)).ToList();
            LocalServices.SynchronizeLists(currentList, WrappedAccounts, compare, x =>
            {
                if (x.IsSelected) x.IsSelected = false;
            });
        }
        /// <summary>
        /// Finds the wrapper whose resolved WrappedElement is this account and forwards its group
        /// list. Accounts with no wrapper in this list are ignored. Resolving WrappedElement may
        /// query storage for each wrapper scanned.
        /// </summary>
        public void SynchronizeGroups(Account account)
        {
            var destinationListAccountWrapper = WrappedAccounts.FirstOrDefault(x => x.WrappedElement == account);
            if (destinationListAccountWrapper == null) return;
            destinationListAccountWrapper.SynchronizeGroups(account.GroupList);
        }
        public void SynchronizePages(Account account)
        {
            var destinationListAccountWrapper = WrappedAccounts.FirstOrDefault(x => x.WrappedElement == account);
            if (destinationListAccountWrapper == null) return;
            destinationListAccountWrapper.SynchronizePages(account.PageList);
        }

        public static DestinationList NewDestList(string name)
        {
            return new DestinationList() { Name = name };
        }


        /// <summary>
        /// Reformatted on every read; the NumberOfSelectedSocialProfile setter raises the change
        /// event for this text.
        /// </summary>
        public string NumberOfSelectedSocialProfileText
        {
            get
            {
                return string.Format(Localizations.DestList_SocialProfileText,
                                    NumberOfSelectedSocialProfile);
            }
        }

        [ProtoMember(2)]
        public int NumberOfSelectedSocialProfile
        {
            get { return _numberOfSelectedSocialProfile; }
            set
            {
                _numberOfSelectedSocialProfile = value;
                RaisePropertyChanged();
                RaisePropertyChanged("NumberOfSelectedSocialProfileText");
            }
        }

        /// <summary>
        /// Runs when an account wrapper's IsSelected is set to true. That account's counts now join
        /// the sums, so the totals are re-announced.
        /// </summary>
        public void ItemAdded(object source)
        {
            NumberOfSelectedSocialProfile += 1;
            RefreshSubItems();
        }

        public void ItemRemoved(object source)
        {
            NumberOfSelectedSocialProfile -= 1;
            RefreshSubItems();
        }

        /// <summary>
        /// Sum of the three totals, each recomputed from WrappedAccounts on every read.
        /// </summary>
        public int TotalSelectedDestinations
        {
            get { return TotalSelectedGroups + TotalSelectedPages + TotalSelectedWalls; }
        }

        /// <summary>
        /// Only accounts with IsSelected contribute, each with its own stored count. Example:
        /// selected accounts with 3 and 2 selected groups give 5. Deselecting the second one gives
        /// 3.
        /// </summary>
        public int TotalSelectedGroups
        {
            get { return WrappedAccounts.Where(x => x.IsSelected).Sum(x => x.NumberOfSelectedGroups); }
        }
        public string TotalSelectedGroupsText
        {
            get
            {
                return string.Format(Localizations.DestList_TotalGroupText,
                                    TotalSelectedGroups);
            }
        }
        public int TotalSelectedPages
        {
            get { return WrappedAccounts.Where(x => x.IsSelected).Sum(x => x.NumberOfSelectedPages); }
        }

        /// <summary>
        /// Each selected account adds at most one, since its NumberOfSelectedWalls is 0 or 1.
        /// </summary>
        public int TotalSelectedWalls
        {
            get { return WrappedAccounts.Where(x => x.IsSelected).Sum(x => x.NumberOfSelectedWalls); }
        }

        public string TotalSelectedPagesText
        {
            get
            {
                return string.Format(Localizations.DestList_TotalPagesText,
                                    TotalSelectedPages);
            }
        }
        public string TotalSelectedWallsText
        {
            get
            {
                return string.Format(Localizations.DestList_TotalWallsText,
                                    TotalSelectedWalls);
            }
        }

        /// <summary>
        /// Only the text forms and TotalSelectedDestinations get change events here. The plain int
        /// totals get none, so bindings must use those to see updates.
        /// </summary>
        public void RefreshSubItems()
        {
            RaisePropertyChanged("TotalSelectedGroupsText");
            RaisePropertyChanged("TotalSelectedPagesText");
            RaisePropertyChanged("TotalSelectedWallsText");
            RaisePropertyChanged("TotalSelectedDestinations");
        }
        /// <summary>
        /// Lazy query: IsSelected is read when the caller enumerates, and resolving each account
        /// may query storage.
        /// </summary>
        public IEnumerable<Account> GetSelectedAccounts()
        {
            return WrappedAccounts.Where(x => x.IsSelected).Select(x => x.WrappedElement);
        }

        /// <summary>
        /// Points every wrapper, selected or not, back at this list before filtering. The returned
        /// sequence is lazy, so selection is read at enumeration time.
        /// </summary>
        public IEnumerable<DestinationListAccountWrapper> GetSelectedAccountsWrapper()
        {
            foreach (DestinationListAccountWrapper wrapper in WrappedAccounts)
            {
                wrapper.TempDestinationListRef = this;

            }
            return WrappedAccounts.Where(x => x.IsSelected);
        }


    }



    /// <summary>
    /// Identity is AccountId alone, so two wrappers for the same account count as one item during
    /// synchronization.
    /// </summary>
    internal class DestinationListAccountWrapperEqualityComparer : IEqualityComparer<DestinationListAccountWrapper>
    {
        public bool Equals(DestinationListAccountWrapper x, DestinationListAccountWrapper y)
        {
            return x.AccountId == y.AccountId;
        }

        public int GetHashCode(DestinationListAccountWrapper obj)
        {
            return obj.AccountId.GetHashCode();
        }
    }

    /// <summary>
    /// Identity is the wrapped destination's Id, so a freshly built wrapper matches an existing one
    /// for the same group or page.
    /// </summary>
    internal class DestinationWrapperEqualityComparer<T> : IEqualityComparer<DestinationWrapper<T>> where T : Destination
    {
        public bool Equals(DestinationWrapper<T> x, DestinationWrapper<T> y)
        {
            return x.WrappedElement.Id == y.WrappedElement.Id;
        }

        public int GetHashCode(DestinationWrapper<T> obj)
        {
            return obj.WrappedElement.Id.GetHashCode();
        }
    }
}
