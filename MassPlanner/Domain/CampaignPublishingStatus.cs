/*
 * Result of Campaign.RefreshPublishingStatus: Errors when the campaign has no destinations or no
 * content, which keeps it from publishing. Stored as protobuf member 10 of the campaign.
 */
namespace MassPlanner.Domain
{
    public enum CampaignPublishingStatus
    {
        Active = 0,
        Errors = 1
    }
}
