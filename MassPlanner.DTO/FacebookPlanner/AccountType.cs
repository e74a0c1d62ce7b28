namespace FacebookPlanner.Client
{
    /// <summary>
    /// The network an account's browser process works for. The numbers equal those of the main
    /// program's Platform, and (int)AccountType is passed to the browser process.
    /// </summary>
    public enum AccountType
    {
        None = 0,
        Facebook = 1,
        Google = 2,
        Twitter = 3,
        Pinterest = 4,
        Instagram = 5
    }
}
