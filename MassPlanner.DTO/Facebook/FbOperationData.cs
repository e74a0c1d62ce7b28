using System.Runtime.Serialization;

namespace MassPlanner.DTO.Facebook
{
    /// <summary>
    /// How one browser operation runs: the page to open, the script call to make there and the
    /// time limits, all in seconds.
    /// </summary>
    [DataContract]
    public class FbOperationData
    {
        /// <summary>
        /// Page opened before the script runs; null runs the script on the current page.
        /// </summary>
        [DataMember]
        public string NavigateURL { get; set; }

        /// <summary>
        /// Script call as a format string filled with ProcessingItem.ExecuteParameters, e.g.
        /// "{0}_SyncGroups({1})".
        /// </summary>
        [DataMember]
        public string JsExecuteFormatCall { get; set; }

        /// <summary>
        /// Status-check call as a format string filled with ProcessingItem.CheckStatusParameters.
        /// </summary>
        [DataMember]
        public string JsCheckStatusFormatCall { get; set; }

        /// <summary>
        /// Page-load limit (the runtime allows 20% more).
        /// </summary>
        [DataMember]
        public int WaitingTimeBeforeFirstCheck { get; set; }

        /// <summary>
        /// Limit for the script's result (the runtime allows 10% more).
        /// </summary>
        [DataMember]
        public int WaitingTimeTotal { get; set; }

        /// <summary>
        /// The operation takes at least this long, counted from before the page is opened.
        /// </summary>
        [DataMember]
        public int MinimumWaitTimeSeconds { get; set; }

        /// <summary>
        /// Adds 0 to 9 seconds to the minimum wait.
        /// </summary>
        [DataMember]
        public bool AllowRandomInMinimumWaitTime { get; set; }

        /// <summary>
        /// File handed to the page's upload dialog.
        /// </summary>
        [DataMember]
        public string ImagePath { get; set; }

        /// <summary>
        /// Files handed to the page's upload dialog.
        /// </summary>
        [DataMember]
        public string[] ImagesPaths { get; set; }

        /// <summary>
        /// Where a picture of the page is saved after a success; null saves none.
        /// </summary>
        [DataMember]
        public string ImageSaveLocation { get; set; }
    }
}
