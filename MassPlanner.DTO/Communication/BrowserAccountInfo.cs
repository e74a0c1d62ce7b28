using System.Runtime.Serialization;

namespace MassPlanner.DTO.Communication
{
    /// <summary>
    /// What a browser process learns about its account: the name shown, the cookie sub-folder
    /// under BrowserCookies and the script file to load into pages.
    /// </summary>
    [DataContract]
    public class BrowserAccountInfo
    {
        [DataMember]
        public string AccountName { get; set; }

        [DataMember]
        public string BrowserSubPath { get; set; }

        [DataMember]
        public string UniqueFile { get; set; }
    }
}
