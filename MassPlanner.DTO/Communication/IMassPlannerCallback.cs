using System.ServiceModel;

namespace MassPlanner.DTO.Communication
{
    /// <summary>
    /// What the main program calls on an account's browser process, through the callback channel
    /// of its IMassPlannerService session.
    /// </summary>
    public interface IMassPlannerCallback
    {
        [OperationContract]
        void NavigateTo(string url);

        /// <summary>
        /// Remembers the address the current operation works on; null clears it.
        /// </summary>
        [OperationContract]
        void SetCurrentUrl(string url);

        /// <summary>
        /// Runs a script in the current page; results come back through
        /// IMassPlannerService.ProcessMessageFromEmbeddedBrowser.
        /// </summary>
        [OperationContract]
        void ExecuteJavascript(string script);

        /// <summary>
        /// True while the page is still loading.
        /// </summary>
        [OperationContract]
        bool IsWorking();

        [OperationContract]
        void ResetExternalClick();

        /// <summary>
        /// The file the next upload dialog of the page receives.
        /// </summary>
        [OperationContract]
        void SetImageUploadLocation(string path);

        /// <summary>
        /// The files the next upload dialog of the page receives.
        /// </summary>
        [OperationContract]
        void SetImagesUploadLocation(string[] paths);

        /// <summary>
        /// Saves a picture of the page to the path, or to the error-image folder when it is null.
        /// </summary>
        [OperationContract]
        void SaveCurrentBrowserImage(string path);

        /// <summary>
        /// Replaces the script file loaded into pages.
        /// </summary>
        [OperationContract]
        void SetUniqueFile(string uniqueFile);

        [OperationContract]
        void ShowBrowserPage();

        /// <summary>
        /// Shows the button with which the user confirms a manual login.
        /// </summary>
        [OperationContract]
        void ShowConfirmButton();

        /// <summary>
        /// Ends the browser process.
        /// </summary>
        [OperationContract]
        void Quit();
    }
}
