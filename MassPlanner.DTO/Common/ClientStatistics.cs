using System.Runtime.Serialization;

namespace Common.DTO
{
    /// <summary>
    /// Anonymous usage figures a client uploads to the server (UploadClientAnonymousStatistics).
    /// </summary>
    [DataContract]
    public class ClientStatistics
    {
    }
}
