using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;

namespace MassPlanner.DTO.Facebook
{
    /// <summary>
    /// One browser operation and its result. The runtime runs it in the account's browser; the
    /// browser's messages (matched by OperationUniqueCode) or a time limit finalize it.
    /// </summary>
    [DataContract]
    public class ProcessingItem
    {
        #region Error codes

        /// <summary>
        /// The browser was reset while the item ran. Temporary: neither the account nor the post
        /// is at fault, the item can be tried again later.
        /// </summary>
        public const int BrowserResetErrorCode = 1001;

        /// <summary>
        /// The browser did not start or the page did not load within the limit. Temporary.
        /// </summary>
        public const int PageLoadTimeoutErrorCode = 1002;

        /// <summary>
        /// The script gave no final result within the limit. Temporary.
        /// </summary>
        public const int TimeoutErrorCode = 1003;

        /// <summary>
        /// The error codes this class sets itself; all of them are temporary.
        /// </summary>
        public static readonly int[] TemporaryErrorCodes = { BrowserResetErrorCode, PageLoadTimeoutErrorCode, TimeoutErrorCode };

        #endregion

        /// <summary>
        /// Last code handed out; codes start at 1, so they never equal the reset code -1.
        /// </summary>
        private static int lastOperationUniqueCode;

        /// <summary>
        /// Longest StrippedLogData, in characters.
        /// </summary>
        private const int StrippedLogLength = 200;

        public ProcessingItem()
        {
            OperationUniqueCode = Interlocked.Increment(ref lastOperationUniqueCode);
        }

        /// <summary>
        /// Unique within the process; passed to the script, which reports its results with it.
        /// </summary>
        [DataMember]
        public int OperationUniqueCode { get; set; }

        [DataMember]
        public FbOperationData OperationData { get; set; }

        /// <summary>
        /// Fill OperationData.JsExecuteFormatCall, in order.
        /// </summary>
        [DataMember]
        public string[] ExecuteParameters { get; set; }

        /// <summary>
        /// Fill OperationData.JsCheckStatusFormatCall, in order.
        /// </summary>
        [DataMember]
        public string[] CheckStatusParameters { get; set; }

        private volatile bool _isFinalized;
        /// <summary>
        /// True once the result is final; set from the browser's message thread or the runtime's
        /// loop.
        /// </summary>
        [DataMember]
        public bool IsFinalized
        {
            get { return _isFinalized; }
            set { _isFinalized = value; }
        }

        [DataMember]
        public bool IsSuccesfull { get; set; }

        /// <summary>
        /// 0 when there is no error.
        /// </summary>
        [DataMember]
        public int ErrorCode { get; set; }

        /// <summary>
        /// What the script (or the runtime) logged about the operation.
        /// </summary>
        [DataMember]
        public string LogData { get; set; }

        /// <summary>
        /// The script's result as JSON.
        /// </summary>
        [DataMember]
        public string JsonResult { get; set; }

        /// <summary>
        /// LogData for a status line: markup removed, white space collapsed to single spaces and
        /// cut to 200 characters ("..." marks a cut); empty when there is no log.
        /// </summary>
        public string StrippedLogData
        {
            get
            {
                if (string.IsNullOrEmpty(LogData)) return string.Empty;
                var text = Regex.Replace(LogData, "<[^>]*>", " ");
                text = Regex.Replace(text, @"\s+", " ").Trim();
                if (text.Length > StrippedLogLength)
                {
                    text = text.Substring(0, StrippedLogLength) + "...";
                }
                return text;
            }
        }

        /// <summary>
        /// Finalizes the item as failed because the browser was reset.
        /// </summary>
        public void SetBrowserResetError()
        {
            SetError(BrowserResetErrorCode, "The browser was reset while the operation ran.");
        }

        /// <summary>
        /// Finalizes the item as failed because the browser or the page did not load in time.
        /// </summary>
        public void SetPageLoadTimeoutError()
        {
            SetError(PageLoadTimeoutErrorCode, "The page did not load in time.");
        }

        /// <summary>
        /// Finalizes the item as failed because no final result came in time.
        /// </summary>
        public void SetTimeoutError()
        {
            SetError(TimeoutErrorCode, "The operation did not finish in time.");
        }

        /// <summary>
        /// A final result is kept: an item already finalized is left as it is. A log the browser
        /// sent with a partial result stays after the error text.
        /// </summary>
        private void SetError(int errorCode, string logData)
        {
            if (IsFinalized) return;
            IsSuccesfull = false;
            ErrorCode = errorCode;
            LogData = string.IsNullOrEmpty(LogData) ? logData : logData + " " + LogData;
            IsFinalized = true;
        }
    }
}
