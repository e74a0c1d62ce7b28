using System.Runtime.Serialization;

namespace Common.DTO
{
    /// <summary>
    /// A message to the support desk; Logs and ErrorImageLogs are Base64 archives of the log and
    /// error-image folders, or null.
    /// </summary>
    [DataContract]
    public class SupportMessageDTO
    {
        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Logs { get; set; }

        [DataMember]
        public string ErrorImageLogs { get; set; }
    }
}
