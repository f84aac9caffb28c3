namespace valviRel.Host.Services
{
    /// <summary>
    /// Should be fired off if something goes wrong in a chain and we're unable to recover 
    /// </summary>
    public interface IOrderlyShutDownService
    {
        /// <summary>
        /// Meant as the path for stopping the application when a chain cannot recover.
        /// </summary>
        void Shutdown();
    }
}
