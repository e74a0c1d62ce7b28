/*
 * Code-behind for four screens that each take the shared TopViewModel and use it as their data
 * context, so all bindings resolve against one object. Clicks on a row's text block read the row's
 * item from Tag and pass it to the view model's edit methods. In the selection lists, selecting a
 * row flips that item's IsSelected flag and then clears the selection, so clicking the same row
 * again flips it back. Hyperlinks open in an external browser.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using MassPlanner.ViewModel;

namespace MassPlanner.View
{
    public partial class AccountsView : UserControl
    {
        public AccountsView(TopViewModel topViewModel)
        {
            // DataContext is set before InitializeComponent so bindings created while the XAML
            // loads already find the view model.
            this.TopViewModel = topViewModel;
            this.DataContext = this.TopViewModel;
            InitializeComponent();
        }

        public TopViewModel TopViewModel { get; set; }

        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            DTO.Services.CampaignServices.OpenExternalBrowser(e.Uri.AbsoluteUri);
            // Marking the event handled keeps the hosting control from navigating to the address
            // itself after the external browser has been opened.
            e.Handled = true;
        }

        void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The row's AccountViewModel is expected in Tag; any other sender or Tag value is
            // ignored.
            var control = sender as TextBlock;
            if (control == null) return;
            var account = control.Tag as AccountViewModel;
            if(account == null) return;
            TopViewModel.OpenEditAccount(account);
        }
    }

    public partial class AdvancedSelectionView : UserControl, Tools.IClose
    {
        public AdvancedSelectionView(TopViewModel topViewModel)
        {
            this.TopViewModel = topViewModel;
            this.DataContext = this.TopViewModel;
            InitializeComponent();
        }

        public TopViewModel TopViewModel { get; set; }

        void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected wrapper is for either a group or a page, and each cast matches only one
            // of them, so at most one toggle runs per click.
            var group = this.lvWrapped.SelectedItem as Domain.DestinationWrapper<Domain.Group>;
            if (group != null)
            {
                group.IsSelected = !group.IsSelected;
            }

            var page = this.lvWrapped.SelectedItem as Domain.DestinationWrapper<Domain.Page>;
            if (page != null)
            {
                page.IsSelected = !page.IsSelected;
            }

            // Clearing the selection raises SelectionChanged again with a null item; both casts
            // then fail, so that second call only clears again and toggles nothing.
            this.lvWrapped.SelectedItem = null;
        }

        public void Close()
        {
            // Closing is handed to the view model that currently owns the advanced selection.
            this.TopViewModel.DestinationListViewModel.CurrentAdvancedSelectionViewModel.Close();
        }
    }

    public partial class CampaignsView : UserControl
    {
        public CampaignsView(TopViewModel topViewModel)
        {
            this.TopViewModel = topViewModel;
            this.DataContext = this.TopViewModel;
            InitializeComponent();
        }

        public TopViewModel TopViewModel { get; set; }

        void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var control = sender as TextBlock;
            if (control == null) return;
            // Unlike the accounts list, Tag here holds the Domain.Campaign itself, not a view
            // model.
            var campaign = control.Tag as Domain.Campaign;
            if (campaign == null) return;
            this.TopViewModel.CampaignViewModel.OpenEditCampaign(campaign);
        }
    }

    public partial class CampaignEditView : UserControl
    {
        public CampaignEditView(TopViewModel topViewModel)
        {
            this.TopViewModel = topViewModel;
            this.DataContext = this.TopViewModel;
            InitializeComponent();
        }

        public TopViewModel TopViewModel { get; set; }


        private void LvDestLists_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is cleared only when the item is a destination-list wrapper, which
            // lets the same row be clicked again to toggle it back.
            var destinationList = this.lvDestLists.SelectedItem as Domain.CampaignDestinationListtWrapper;
            if (destinationList != null)
            {
                destinationList.IsSelected = !destinationList.IsSelected;
                this.lvDestLists.SelectedItem = null;
            }
        }
    }
}
