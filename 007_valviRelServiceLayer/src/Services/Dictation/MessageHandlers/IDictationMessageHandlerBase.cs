/*
 * Generic contract for asynchronous handlers of a dictation message type derived from
 * DictationWebToNativeMessageBase.
 */
using System.Threading.Tasks;
using valviRel.ServiceLayer.Services.Dictation.Dto;

namespace valviRel.ServiceLayer.Services.Dictation.MessageHandlers
{
    public interface IDictationMessageHandlerBase<TRequest> where TRequest : DictationWebToNativeMessageBase
    {
        Task HandleMessage(TRequest message);
    }
}
