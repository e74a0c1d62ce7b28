using System;
using System.Runtime.Serialization;

namespace Common.DTO
{
    /// <summary>
    /// The signed-in user's record as the maker's server returns it on login.
    /// </summary>
    [DataContract]
    public class UserDTO
    {
        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public DateTime AccountRenewalDate { get; set; }

        [DataMember]
        public LicenseType LicenseType { get; set; }

        [DataMember]
        public int RemainingDaysToExpiration { get; set; }
    }
}
