/*
 * Represents one account inside a destination list and resolves the account lazily from model
 * storage by its id. The group, page and wall wrappers are not held here; they are fetched from
 * the account using this wrapper's Id. Child wrappers report selection changes through ItemAdded
 * and ItemRemoved. These adjust per-type counters whose setters call RefreshSubItems on
 * Notifications, so the owning list's totals refresh. Its own IsSelected reports to Notifications
 * in the same way, one level up.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MassPlanner.DTO.Services;
using MassPlanner.Properties;
using MassPlanner.Service;
using MassPlanner.Domain.Base;
using ProtoBuf;

namespace MassPlanner.Domain
{
    [Serializable]
    [ProtoContract]
    public class DestinationListAccountWrapper : DomainBase, IWrapperNotifications
    {
        /// <summary>
        /// Filled on the first read of WrappedElement.
        /// </summary>
        [NonSerialized]
        private Account cachedAccount;
        private bool _isSelected;
        private int _numberOfSelectedGroups;
        private int _numberOfSelectedPages;
        private Guid _accountId;


        public Guid AccountId
        {
            get { return _accountId; }
            set
            {
                _accountId = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Set by DestinationList.GetSelectedAccountsWrapper for every wrapper in that list.
        /// </summary>
        [NonSerialized]
        private DestinationList _tempDestinationListRef;

        public Account WrappedElement
        {
            // The first read gets ModelStorageService from the container and looks up AccountId.
            // If the lookup yields null, nothing is cached and the next read looks it up again.
            get { return cachedAccount ?? (cachedAccount = IOCProvider.Instance.Get<ModelStorageService>().GetAccount(AccountId)); }
        }

        /// <summary>
        /// DestinationList passes itself here, so it receives this account's selection changes and
        /// total refreshes.
        /// </summary>
        public IWrapperNotifications Notifications { get; set; }

        public DestinationListAccountWrapper(Guid accountId, IWrapperNotifications notifications)
        {
            AccountId = accountId;
            Notifications = notifications;

        }

        public ObservableRangeCollection<DestinationWrapper<Group>> WrappedGroups
        {
            get { return WrappedElement.GetDestinationWrapperCollectionGroups(Id); }
        }
        /// <summary>
        /// Creates the single wall wrapper on first access, aimed at the account's WallDestination
        /// with this wrapper as its notifier. Later reads return that first entry. Because of this,
        /// reading NumberOfSelectedWalls can add the wrapper.
        /// </summary>
        public DestinationWrapper<Wall> WrappedWall
        {
            get
            {
                if (!WrappedElement.GetDestinationWrapperCollectionWalls(Id).Any())
                {
                    WrappedElement.GetDestinationWrapperCollectionWalls(Id).Add(new DestinationWrapper<Wall>(WrappedElement.WallDestination, this));
                }
                return WrappedElement.GetDestinationWrapperCollectionWalls(Id).FirstOrDefault();

            }
        }
        public ObservableRangeCollection<DestinationWrapper<Page>> WrappedPages
        {
            get { return WrappedElement.GetDestinationWrapperCollectionPages(Id); }
        }

        /// <summary>
        /// The setter also refreshes the owning list's totals. It calls Notifications without a
        /// null check, unlike IsSelected.
        /// </summary>
        public int NumberOfSelectedGroups
        {
            get { return _numberOfSelectedGroups; }
            set
            {
                _numberOfSelectedGroups = value;
                RaisePropertyChanged();
                RaisePropertyChanged("TotalGroupsText");
                Notifications.RefreshSubItems();
            }
        }

        /// <summary>
        /// No backing field, so its change event is raised from ItemAdded, ItemRemoved and
        /// RefreshSubItems.
        /// </summary>
        public int NumberOfSelectedWalls
        {
            get { return WrappedWall.IsSelected ? 1 : 0; }
        }

        public int NumberOfSelectedPages
        {
            get { return _numberOfSelectedPages; }
            set
            {
                _numberOfSelectedPages = value;
                RaisePropertyChanged();
                RaisePropertyChanged("TotalPagesText");
                Notifications.RefreshSubItems();
            }
        }

        public string Name
        {
            get { return WrappedElement.Name; }
        }
        public string Email
        {
            get { return WrappedElement.Email; }
        }
        public string PlatformText
        {
            get { return WrappedElement.PlatformRoot; }
        }

        /// <summary>
        /// Every assignment, even one repeating the current value, calls ItemAdded or ItemRemoved
        /// when Notifications is set. DestinationWrapper instead returns early on an unchanged
        /// value.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                if (Notifications != null)
                {
                    if (value)
                    {
                        Notifications.ItemAdded(WrappedElement);
                    }
                    else
                    {
                        Notifications.ItemRemoved(WrappedElement);
                    }
                }
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Shows selected against available, for example 2 selected of 5 groups.
        /// </summary>
        public string TotalGroupsText
        {
            get
            {
                return string.Format(Localizations.DestList_TotalDestText,
                                    NumberOfSelectedGroups, WrappedGroups.Count);
            }
        }
        public string TotalPagesText
        {
            get
            {
                return string.Format(Localizations.DestList_TotalDestText,
                                    NumberOfSelectedPages, WrappedPages.Count);
            }
        }

        public DestinationList TempDestinationListRef
        {
            get { return _tempDestinationListRef; }
            set { _tempDestinationListRef = value; }
        }

        /// <summary>
        /// Wraps each current group with this wrapper as notifier and reconciles WrappedGroups by
        /// destination Id. Items handed to the action are deselected through IsSelected. That calls
        /// ItemRemoved, which lowers NumberOfSelectedGroups.
        /// </summary>
        public void SynchronizeGroups(IList<Group> groupList)
        {
            var compare = new DestinationWrapperEqualityComparer<Group>();
            var currentList = groupList.Select(x => new DestinationWrapper<Group>(x, this)).ToList();
            LocalServices.SynchronizeLists(currentList, WrappedGroups, compare, x =>
                                                                  {
                                                                      if (x.IsSelected) x.IsSelected = false;
                                                                  });
            RaisePropertyChanged("TotalGroupsText");
        }




        /// <summary>
        /// Same reconciliation as SynchronizeGroups, applied to WrappedPages and
        /// NumberOfSelectedPages.
        /// </summary>
        public void SynchronizePages(IList<Page> pageList)
        {
            var compare = new DestinationWrapperEqualityComparer<Page>();
            var currentList = pageList.Select(x => new DestinationWrapper<Page>(x, this)).ToList();
            LocalServices.SynchronizeLists(currentList, WrappedPages, compare, x =>
            {
                if (x.IsSelected) x.IsSelected = false;
            });
            RaisePropertyChanged("TotalPagesText");
        }

        /// <summary>
        /// Dispatches on the destination's runtime type. A group or page moves its counter, whose
        /// setter refreshes the list. A wall has no counter, so its event is raised and the list
        /// refreshed here.
        /// </summary>
        public void ItemAdded(object source)
        {
            if (source is Group)
                NumberOfSelectedGroups += 1;
            if (source is Page)
                NumberOfSelectedPages += 1;

            if (source is Wall)
            {
                RaisePropertyChanged("NumberOfSelectedWalls");
                Notifications.RefreshSubItems();
            }


        }

        public void ItemRemoved(object source)
        {
            if (source is Group)
                NumberOfSelectedGroups -= 1;
            if (source is Page)
                NumberOfSelectedPages -= 1;

            if (source is Wall)
            {
                RaisePropertyChanged("NumberOfSelectedWalls");
                Notifications.RefreshSubItems();
            }
        }

        /// <summary>
        /// Only re-announces the wall count; the group and page counters raise their own events
        /// when set.
        /// </summary>
        public void RefreshSubItems()
        {
            RaisePropertyChanged("NumberOfSelectedWalls");
        }

        /// <summary>
        /// Replaces the running counts with a recount of selected wrappers, for example 3 of 7
        /// groups selected sets 3. Each assignment also refreshes the owning list.
        /// </summary>
        public void UpdateNumbers()
        {
            NumberOfSelectedGroups = WrappedGroups.Count(x => x.IsSelected);
            NumberOfSelectedPages = WrappedPages.Count(x => x.IsSelected);
        }
    }
}
