/*
 * The social network an account belongs to. The numbers are stored with the account and match
 * FacebookPlanner.Client.AccountType one for one, since (int)AccountType goes to the browser
 * process and a Platform is cast to it.
 */
namespace MassPlanner.Domain
{
    public enum Platform
    {
        None = 0,
        Facebook = 1,
        GooglePlus = 2,
        Twitter = 3,
        Pinterest = 4,
        Instagram = 5
    }
}
