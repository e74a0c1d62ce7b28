/*
 * Code-behind for one entry in a posting schedule list; a left click on an entry's StackPanel
 * opens the edit screen for the SchedulingItem stored in that panel's Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MassPlanner.Domain;
using MassPlanner.DTO.Services;
using MassPlanner.ViewModel;

namespace MassPlanner.View.Campaign
{
    /// <summary>
    /// Interaction logic for PostScheduleItem.xaml
    /// </summary>
    public partial class PostScheduleItem
    {
        public PostScheduleItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler expects a StackPanel sender whose Tag holds the SchedulingItem, returns
        /// early when Tag holds anything else, and gets TopViewModel from IOCProvider because this
        /// control keeps no reference to it.
        /// </summary>
        void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var sp = sender as StackPanel;

            SchedulingItem clickedItem = sp.Tag as SchedulingItem;

            if (clickedItem == null)
                return;

            IOCProvider.Instance.Get<TopViewModel>().CampaignViewModel.OpenEditSchedulingItem(clickedItem);
        }
    }
}
