/*
 * Told by an account's view model when a sync has refreshed the account's groups or pages, so the
 * destination lists can take the new ones in.
 */
using MassPlanner.Domain;

namespace MassPlanner.ViewModel
{
    public interface IAccountSyncOptions
    {
        void UpdatedGroups(Account account);

        void UpdatedPages(Account account);
    }
}
