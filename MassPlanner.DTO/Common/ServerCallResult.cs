using System.Runtime.Serialization;

namespace Common.DTO
{
    /// <summary>
    /// The answer to a server call: IsAuthenticated false means the session or login was refused
    /// and RequestedValue holds nothing useful.
    /// </summary>
    [DataContract]
    public class ServerCallResult<T>
    {
        [DataMember]
        public bool IsAuthenticated { get; set; }

        [DataMember]
        public T RequestedValue { get; set; }
    }
}
