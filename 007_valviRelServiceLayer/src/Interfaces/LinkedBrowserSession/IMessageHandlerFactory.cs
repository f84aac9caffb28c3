/*
 * Declares creation of a request handler for one inbound web message within a workspace given by
 * integer id.
 */
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IMessageHandlerFactory
    {
        IRequestHandler CreateHandler(int workspaceId, ValvirelWebToNativeMessage message);
    }
}
