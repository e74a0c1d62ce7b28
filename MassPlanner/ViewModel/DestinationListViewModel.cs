/*
 * Drives the destination-list editing screen: OpenEditDestList rebuilds the breadcrumb trail,
 * records the chosen list and switches the main area to the edit view. From that screen, the group
 * and page commands take one account wrapper, expose its wrapped groups or pages to a new
 * AdvancedSelectionViewModel, and open the modal selection popup through Navigation. Both
 * selection commands read CurrentDestinationList for the popup title, so OpenEditDestList must
 * have run first.
 */
using System.Linq;
using GalaSoft.MvvmLight.Command;
using MassPlanner.Domain;
using MassPlanner.Domain.Interfaces;
using MassPlanner.Properties;

namespace MassPlanner.ViewModel
{
    public class DestinationListViewModel : BaseViewModel
    {
        public Navigation Navigation { get; set; }

        private DestinationList _currentDestinationList;

        public DestinationList CurrentDestinationList
        {
            get { return _currentDestinationList; }
            set { _currentDestinationList = value; RaisePropertyChanged(); }
        }

        private DestinationListAccountWrapper _currentDestinationListAccountWrapper;

        public DestinationListAccountWrapper CurrentDestinationListAccountWrapper
        {
            get { return _currentDestinationListAccountWrapper; }
            set { _currentDestinationListAccountWrapper = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Backing fields for the lazily built commands; each getter creates its RelayCommand on
        /// first access and returns the same instance afterwards.
        /// </summary>
        private RelayCommand<DestinationListAccountWrapper> _openGroupSelection;
        private RelayCommand<DestinationListAccountWrapper> _openPagesSelection;
        private RelayCommand<DestinationList> _openEditDestListCommand;

        public IBreadCrumbManager BreadCrumbManager { get; set; }

        public DestinationListViewModel(Navigation navigation, IBreadCrumbManager breadCrumbManager)
        {
            Navigation = navigation;
            BreadCrumbManager = breadCrumbManager;
        }

        public RelayCommand<DestinationListAccountWrapper> OpenGroupSelectionCommand
        {
            get
            {
                return _openGroupSelection ??
                       (_openGroupSelection = new RelayCommand<DestinationListAccountWrapper>(OpenGroupSelection));
            }
        }

        public RelayCommand<DestinationListAccountWrapper> OpenPagesSelectionCommand
        {
            get
            {
                return _openPagesSelection ??
                       (_openPagesSelection =
                        new RelayCommand<DestinationListAccountWrapper>(OpenPagesSelection));
            }
        }

        public RelayCommand<DestinationList> OpenEditDestListCommand
        {
            get
            {
                return _openEditDestListCommand ??
                       (_openEditDestListCommand =
                        new RelayCommand<DestinationList>(OpenEditDestList));
            }
        }

        public void OpenEditDestList(DestinationList destinationList)
        {
            BreadCrumbManager.ResetBreadCrumb();
            BreadCrumbManager.AddDestinationListBreadCrumb();
            // The crumb carries OpenEditDestListCommand with this list as its parameter, so
            // selecting it later runs this method again for the same list and rebuilds the same
            // trail from scratch.
            BreadCrumbManager.AddBreadCrumb(new BreadCrumb(destinationList.Name, OpenEditDestListCommand, destinationList));
            BreadCrumbManager.BackIsVisible = true;
            BreadCrumbManager.SetDestListBack();
            CurrentDestinationList = destinationList;
            Navigation.OpenEditDestinationWindow();
        }

        /// <summary>
        /// Holds the selection model for whichever account popup was opened last; the group and
        /// page commands replace it with a new instance on every call rather than reusing it.
        /// </summary>
        private AdvancedSelectionViewModel _currentAdvancedSelectionViewModel;

        public AdvancedSelectionViewModel CurrentAdvancedSelectionViewModel
        {
            get { return _currentAdvancedSelectionViewModel; }
            set { _currentAdvancedSelectionViewModel = value; RaisePropertyChanged(); }
        }

        private void OpenGroupSelection(DestinationListAccountWrapper wrapper)
        {
            CurrentDestinationListAccountWrapper = wrapper;
            // Select with explicit type arguments presents each DestinationWrapper<Group> as an
            // IAdvancedSelectionItem; the query is deferred, so it reads WrappedGroups when
            // enumerated. The model is assigned before the popup opens because that call blocks
            // until the popup closes.
            CurrentAdvancedSelectionViewModel =
                new AdvancedSelectionViewModel(
                    CurrentDestinationListAccountWrapper.WrappedGroups.Select<DestinationWrapper<Group>, IAdvancedSelectionItem>(x => x));
            Navigation.OpenDestinationsSelectionPopup(CurrentDestinationList.Name, wrapper.Name, Localizations.General_Group);
        }

        private void OpenPagesSelection(DestinationListAccountWrapper wrapper)
        {
            CurrentDestinationListAccountWrapper = wrapper;
            CurrentAdvancedSelectionViewModel =
                new AdvancedSelectionViewModel(
                    CurrentDestinationListAccountWrapper.WrappedPages.Select<DestinationWrapper<Page>, IAdvancedSelectionItem>(x => x));
            // Same flow as the group selection, using the pages list and the pages label in the
            // popup title.
            Navigation.OpenDestinationsSelectionPopup(CurrentDestinationList.Name, wrapper.Name, Localizations.General_Pages);
        }
    }
}
