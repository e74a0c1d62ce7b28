/*
 * State of an account's login. Each name is also the resource key of its display text
 * (Account.AccountStatusText), so the names must not change; the numbers are stored.
 */
namespace MassPlanner.Domain
{
    public enum AccountStatus
    {
        Valid = 0,
        Invalid = 1,
        InvalidCredentials = 2,
        Blocked = 3,
        NoInternetConnection = 4,
        WaitingForInitialization = 5
    }
}
