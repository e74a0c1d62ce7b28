/*
 * Two factories map a platform to a new IAccountEp and a campaign type to a new
 * ICampaignSchedulerEp. Each call builds a fresh object, so no state is shared between callers.
 * Any value without a case returns null, so callers must check the result.
 */
using MassPlanner.Domain.AccountEp;

namespace MassPlanner.Domain
{
    class EpResolver
    {
        public static IAccountEp GetAccountEp(Platform platform)
        {
            switch (platform)
            {
                case Platform.GooglePlus:
                    return new GPlusAccountEp();
                case Platform.Facebook:
                    return new FacebookAccountEp();
                case Platform.Twitter:
                    return new TwitterAccountEp();
                case Platform.Pinterest:
                    return new PinterestAccountEp();
                default:
                    return null;
            }
        }
        public static ICampaignSchedulerEp GetCampaignSchedulerEp(CampaignType campaignType)
        {

            switch (campaignType)
            {
                case CampaignType.Standard:
                    return new StandardCampaignSchedulerEp();
                case CampaignType.Scheduled:
                    return new ScheduledCampaignSchedulerEp();
                case CampaignType.Volume:
                    return new VolumeCampaignSchedulerEp();
                // Unlisted campaign types fall through to null, as unlisted platforms do above.
                default:
                    return null;

            }

        }
    }
}
