/*
 * Publishing strategy of a campaign; EpResolver maps each value to its ICampaignSchedulerEp. The
 * numbers are stored with the campaign.
 */
namespace MassPlanner.Domain
{
    public enum CampaignType
    {
        Standard = 0,
        Scheduled = 1,
        Volume = 2
    }
}
