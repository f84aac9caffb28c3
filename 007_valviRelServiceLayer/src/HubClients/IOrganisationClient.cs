using Valvirel.Desktop.PublicDto;
using valviRel.ServiceLayer.HubClients;

namespace valviRel.ServiceLayer
{
    /// <summary>
    /// The organisation hub client: the server's pushes, and the methods the client calls on the
    /// hub while connected.
    /// </summary>
    public interface IOrganisationClient : IOrganisationClientPush, IPatientThreadMethodsConnected, IWebViewSignalRProxy
    {
    }
}
