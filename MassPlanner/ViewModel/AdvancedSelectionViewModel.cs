/*
 * Holds a list of selectable destinations for bulk picking, keeps a running count of the selected
 * ones and exposes a view of the list filtered by search text. The constructor copies the given
 * items and counts those already selected. It then subscribes to each item's IsSelectedChanged, so
 * every later change moves the count by one instead of recounting. The select-all, none and
 * reverse commands act only on items that pass the current search filter, and the count follows
 * through those same events. Close detaches the handlers from the items.
 */
using System;
using MassPlanner.Domain.Base;
using MassPlanner.Domain.Interfaces;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using MassPlanner.Service;
using System.Linq;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using MassPlanner.Properties;

namespace MassPlanner.ViewModel
{
    public class AdvancedSelectionViewModel : DomainBase
    {
        #region Fields

        /// <summary>
        /// Created on the first read of FilteredDestinationSelectionList and reused after that, so
        /// the filter is attached only once to the default view WPF keeps for this collection.
        /// </summary>
        private ICollectionView viewCache;
        private ObservableRangeCollection<IAdvancedSelectionItem> _destinationSelectionList;
        private int _numberOfSelectedItems;
        private string _searchFilter;
        private RelayCommand _selectAllCommand;
        private RelayCommand _selectNoneCommand;
        private RelayCommand _selectReverseCommand;

        #endregion Fields

        #region Constructors

        public AdvancedSelectionViewModel(IEnumerable<IAdvancedSelectionItem> destinationWrappersList)
        {
            this.DestinationSelectionList = new ObservableRangeCollection<IAdvancedSelectionItem>();
            LocalServices.AddRange(DestinationSelectionList, destinationWrappersList);

            // Items already selected are counted here once; from then on the count moves only
            // through the handler below.
            this.NumberOfSelectedItems = DestinationSelectionList.Count(x => x.IsSelected);
            foreach (var wrapper in DestinationSelectionList)
            {
                wrapper.IsSelectedChanged += wrapper_IsSelectedChanged;
            }
        }

        /// <summary>
        /// Adds or subtracts one per event, so the count is right only if each event reports a real
        /// change; SelectAll and SelectNone set an item only when its state differs.
        /// </summary>
        private void wrapper_IsSelectedChanged(bool isSelected)
        {
            if (isSelected)
                this.NumberOfSelectedItems += 1;
            else
                this.NumberOfSelectedItems -= 1;
        }
        #endregion Constructors

        #region Public Properties

        public string SearchFilter
        {
            get
            {
                return _searchFilter;
            }
            set
            {
                _searchFilter = value;
                RaisePropertyChanged();
                // Refresh reapplies the filter to every item, so the view shows the matching items
                // at once.
                this.FilteredDestinationSelectionList.Refresh();
            }
        }

        /// <summary>
        /// Detaches the count handler from every item; after this, selection changes no longer
        /// update NumberOfSelectedItems.
        /// </summary>
        public void Close()
        {
            foreach (var wrapper in DestinationSelectionList)
            {
                wrapper.IsSelectedChanged -= wrapper_IsSelectedChanged;
            }
        }

        public ICollectionView FilteredDestinationSelectionList
        {
            get
            {
                if (viewCache == null)
                {
                    viewCache = CollectionViewSource.GetDefaultView(DestinationSelectionList);

                    // Case-insensitive substring match: both sides are lowered before Contains, so
                    // the filter "news" keeps "Daily News Page". A null filter, or an item whose
                    // Name is null, always passes.
                    viewCache.Filter = p =>
                        SearchFilter == null ||
                        (p as IAdvancedSelectionItem).Name == null ||
                        (p as IAdvancedSelectionItem).Name.ToLowerInvariant().Contains(SearchFilter.ToLowerInvariant());
                }

                return viewCache;
            }
        }

        public ObservableRangeCollection<IAdvancedSelectionItem> DestinationSelectionList
        {
            get
            {
                return _destinationSelectionList;
            }
            set
            {
                _destinationSelectionList = value;
                RaisePropertyChanged();
            }
        }

        public string NumberOfSelectedItemsText
        {
            get
            {
                // The format receives the selected count and the size of the whole list, not the
                // size of the filtered view.
                return String.Format(Localizations.AdvancedSelection_TotalSelected, this.NumberOfSelectedItems, this.DestinationSelectionList.Count);
            }
        }

        public int NumberOfSelectedItems
        {
            get
            {
                return _numberOfSelectedItems;
            }
            set
            {
                _numberOfSelectedItems = value;
                RaisePropertyChanged();
                // NumberOfSelectedItemsText is computed from this count, so its change is raised
                // too, which refreshes any binding to the text.
                RaisePropertyChanged("NumberOfSelectedItemsText");
            }
        }

        #endregion Public Properties

        #region Selection Methods
        public RelayCommand SelectAllCommand
        {
            get
            {
                return _selectAllCommand
                    ?? (_selectAllCommand = new RelayCommand(SelectAll));
            }
        }

        private void SelectAll()
        {
            // Iterates the filtered view, so items hidden by the search keep their state.
            foreach (IAdvancedSelectionItem item in FilteredDestinationSelectionList)
            {
                if (!item.IsSelected)
                {
                    item.IsSelected = true;
                }
            }
        }

        public RelayCommand SelectNoneCommand
        {
            get
            {
                return _selectNoneCommand
                    ?? (_selectNoneCommand = new RelayCommand(SelectNone));
            }
        }

        private void SelectNone()
        {
            foreach (IAdvancedSelectionItem item in FilteredDestinationSelectionList)
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
            }
        }

        public RelayCommand SelectReverseCommand
        {
            get
            {
                return _selectReverseCommand
                    ?? (_selectReverseCommand = new RelayCommand(SelectReverse));
            }
        }

        private void SelectReverse()
        {
            foreach (IAdvancedSelectionItem item in FilteredDestinationSelectionList)
            {
                // Flips every visible item, and each flip raises one event. Example: 4 visible
                // items with 1 selected, plus 2 hidden selected items, give a count of 3 + 2 = 5.
                item.IsSelected = !item.IsSelected;
            }
        }
        #endregion Selection Methods

    }
}
