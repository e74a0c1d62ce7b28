namespace MassPlanner.DTO.Facebook.Interfaces
{
    /// <summary>
    /// An account's browser runtime as a publisher item sees it: the item hands over its
    /// processing item and then sets its callbacks on the returned provider.
    /// </summary>
    public interface IAppRuntime
    {
        /// <summary>
        /// Sets the item the runtime runs next; returns the provider for its callbacks.
        /// </summary>
        ICallbackProvider SetProcessingItem(ProcessingItem pi);
    }
}
