/*
 * Turns a web-to-native JSON string into a ValvirelWebToNativeMessage via JSONHelpers, and returns
 * a failed WrappedResult instead of throwing.
 */
using System;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    public class MessageDeserialiser : IMessageDeserialiser
    {
        public WrappedResult<ValvirelWebToNativeMessage> Deserialise(string jsonMessage)
        {
            try
            {
                return WrappedResult.Create(JSONHelpers.DeserializeIgnoreCaseAndStringEnums<ValvirelWebToNativeMessage>(jsonMessage));
            }
            catch (Exception e)
            {
                // Any exception is logged with its details, but callers only get one generic
                // failure message whatever went wrong.
                Log.Error(e, "Failed to deserialise web to native message");
                return WrappedResult.Fail<ValvirelWebToNativeMessage>("Failed to deserialise message");
            }
        }
    }
}
