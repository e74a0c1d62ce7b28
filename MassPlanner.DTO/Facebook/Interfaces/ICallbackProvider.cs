using System;

namespace MassPlanner.DTO.Facebook.Interfaces
{
    /// <summary>
    /// Takes the callbacks of the current processing item; each setter returns the provider, so
    /// calls chain.
    /// </summary>
    public interface ICallbackProvider
    {
        /// <summary>
        /// Runs on a pool thread when the item succeeded.
        /// </summary>
        ICallbackProvider SetSuccess(Action successCallback);

        /// <summary>
        /// Runs on a pool thread when the item failed, with its error code and log.
        /// </summary>
        ICallbackProvider SetError(Action<int, string> errorCallback);
    }
}
