namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// Base contract for services that sync work in the background.
    /// </summary>
    public interface ISyncServiceBase
    {
        /// <summary>
        ///     Start listening for work to sync
        /// </summary>
        void StartListeningForWorkToDo();
    }
}
