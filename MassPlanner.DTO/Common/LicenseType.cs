using System.Runtime.Serialization;

namespace Common.DTO
{
    /// <summary>
    /// The kind of licence the server reports for a user; the profile shows its own licence text
    /// for the trial and cancelled-monthly kinds and none for the unlimited lifetime kind.
    /// </summary>
    [DataContract]
    public enum LicenseType
    {
        [EnumMember]
        FreeTrial = 0,
        [EnumMember]
        Monthly = 1,
        [EnumMember]
        CancalledMonthly = 2,
        [EnumMember]
        Lifetime = 3,
        [EnumMember]
        FreeLifetimeUnlimited = 4
    }
}
