/*
 * The breadcrumb trail and back button of the main window (kept by TopViewModel), set by the
 * screens that open a campaign or a destination list.
 */
namespace MassPlanner.ViewModel
{
    public interface IBreadCrumbManager
    {
        bool BackIsVisible { get; set; }

        void ResetBreadCrumb();

        void AddBreadCrumb(BreadCrumb breadCrumb);

        void AddCampaignListBreadCrumb();

        void AddDestinationListBreadCrumb();

        void SetCampaignBack();

        void SetDestListBack();
    }
}
