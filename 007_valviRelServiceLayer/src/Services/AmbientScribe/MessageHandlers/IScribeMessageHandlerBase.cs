/*
 * Two handler contracts for ambient scribe web-to-native messages. The first handles a command
 * with no reply. The second returns a typed response derived from
 * AmbientScribeNativeToWebMessageBase.
 */
using System.Threading.Tasks;
using valviRel.Shared.DTO.AmbientScribe;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers
{
    public interface IScribeMessageHandlerBase<TCommand> where TCommand : AmbientScribeWebToNativeMessageBase
    {
        Task HandleMessage(TCommand message);
    }

    public interface IScribeMessageHandlerBase<TRequest, TResponse>
        where TRequest : AmbientScribeWebToNativeMessageBase
        where TResponse : AmbientScribeNativeToWebMessageBase
    {
        Task<TResponse> HandleMessage(TRequest message);
    }
}
