/*
 * Treats two destination-list wrappers as equal when their wrapped lists share the same Id,
 * hashing on that Id.
 */
using System.Collections.Generic;

namespace MassPlanner.Domain
{
    internal class CampaigDestinationListtWrapperEqualityComparer : IEqualityComparer<CampaignDestinationListtWrapper>
    {
        public bool Equals(CampaignDestinationListtWrapper x, CampaignDestinationListtWrapper y)
        {
            // Two wrapper objects built separately for the same list compare equal.
            return x.WrappedElement.Id == y.WrappedElement.Id;
        }

        public int GetHashCode(CampaignDestinationListtWrapper obj)
        {
            return obj.WrappedElement.Id.GetHashCode();
        }
    }
}
