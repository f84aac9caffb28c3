/*
 * Declares parsing of a JSON string into a web-to-native message, with failure carried in a
 * WrappedResult.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IMessageDeserialiser
    {
        WrappedResult<ValvirelWebToNativeMessage> Deserialise(string jsonMessage);
    }
}
