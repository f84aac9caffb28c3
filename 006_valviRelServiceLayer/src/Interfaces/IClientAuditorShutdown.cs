/*
 * Exposes one method, FlushRunningRequests, for use at shutdown.
 */
namespace valviRel.ServiceLayer.Interfaces
{
    public interface IClientAuditorShutdown
    {
        void FlushRunningRequests();
    }
}
