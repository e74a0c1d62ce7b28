using System.ServiceModel;
using MassPlanner.DTO.Facebook;

namespace MassPlanner.DTO.Communication
{
    /// <summary>
    /// What an account's browser process calls on the main program, over the named pipe
    /// net.pipe://127.0.0.1/MassPlanner&lt;pid&gt;/MassPlannerService. The int argument is the Id
    /// the process got as its first command-line argument. The session keeps the callback channel
    /// through which the main program drives the browser.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IMassPlannerCallback))]
    public interface IMassPlannerService
    {
        /// <summary>
        /// First call of a browser process; ties its callback channel and process id to the
        /// browser with this Id. False when no such browser is registered.
        /// </summary>
        [OperationContract]
        bool RegisterProcess(int id, int processId);

        [OperationContract]
        void JsAlert(string uniqueAccount, string text);

        [OperationContract]
        void JsError(string text);

        /// <summary>
        /// The result (or partial result) of the script call with result.OperationUniqueCode.
        /// </summary>
        [OperationContract]
        void ProcessMessageFromEmbeddedBrowser(ProcessingItemStatus result, int id);

        /// <summary>
        /// The user confirmed a manual login in the browser window.
        /// </summary>
        [OperationContract]
        void ConfirmLoggedOnFacebook(int id);

        /// <summary>
        /// The account's name, its cookie sub-folder and the script file to load into pages.
        /// </summary>
        [OperationContract]
        BrowserAccountInfo GetAccountInfo(int uniqueId);

        [OperationContract]
        void WindowIsHidden(int id);

        [OperationContract]
        void Captcha(int uniqueId, string messageText, string fileName);

        [OperationContract]
        void BrowserInitialized(int uniqueId);

        [OperationContract]
        void BrowserCreated(int uniqueId);
    }
}
