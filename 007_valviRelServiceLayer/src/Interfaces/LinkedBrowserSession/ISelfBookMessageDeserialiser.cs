/*
 * Turns a JSON message string into a WebToSelfBookMessage wrapped in a WrappedResult.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface ISelfBookMessageDeserialiser
    {
        WrappedResult<WebToSelfBookMessage> Deserialise(string jsonMessage);
    }
}
