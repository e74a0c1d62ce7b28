using System;
using System.Runtime.Serialization;

namespace Common.DTO
{
    /// <summary>
    /// A paid module the server has enabled for the user; the CampaignServices.Has...Module checks
    /// look modules up by Name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Module
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
