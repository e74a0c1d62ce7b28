using System.Runtime.Serialization;

namespace MassPlanner.DTO.Facebook
{
    /// <summary>
    /// A result the browser process reports for the script call with OperationUniqueCode (-1 for
    /// the reset call). IsFinalized false marks a partial result; ErrorCode 0 with IsSuccessful
    /// false carries no result.
    /// </summary>
    [DataContract]
    public class ProcessingItemStatus
    {
        [DataMember]
        public int OperationUniqueCode { get; set; }

        [DataMember]
        public bool IsFinalized { get; set; }

        [DataMember]
        public bool IsSuccessful { get; set; }

        [DataMember]
        public int ErrorCode { get; set; }

        [DataMember]
        public string Log { get; set; }

        [DataMember]
        public string JsonResult { get; set; }
    }
}
