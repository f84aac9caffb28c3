/*
 * Turns JSON into a WebToSelfBookMessage, matching property names case-insensitively and enums by
 * name. Any exception is logged and returned as a failed WrappedResult, so callers check Success
 * rather than catching.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession;

public class SelfBookMessageDeserialiser : ISelfBookMessageDeserialiser
{
    public WrappedResult<WebToSelfBookMessage> Deserialise(string jsonMessage)
    {
        try
        {
            var message = WrappedResult.Create(jsonMessage.DeserializeIgnoreCaseAndStringEnums<WebToSelfBookMessage>());
            return message;
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to deserialise web to self book message");
            return WrappedResult.Fail<WebToSelfBookMessage>("Failed to deserialise message");
        }
    }
}
