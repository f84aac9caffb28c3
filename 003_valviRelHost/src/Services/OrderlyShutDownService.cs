using valviRel.ServiceLayer.Interfaces;

namespace valviRel.Host.Services
{
    /// <summary>
    /// Runs before the composition root disposes its services: audit requests still queued are
    /// sent while the services they need can still be used.
    /// </summary>
    public class OrderlyShutDownService : IOrderlyShutDownService
    {
        private readonly IClientAuditorShutdown _clientAuditorShutdown;

        public OrderlyShutDownService(IClientAuditorShutdown clientAuditorShutdown)
        {
            _clientAuditorShutdown = clientAuditorShutdown;
        }

        public void Shutdown() => _clientAuditorShutdown.FlushRunningRequests();
    }
}
