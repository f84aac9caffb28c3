using valviRel.ServiceLayer.Services.Dictation.Dto;

namespace valviRel.ServiceLayer.Services.Dictation.MessageHandlers
{
    public interface ITranscriptMessageHandler : IDictationMessageHandlerBase<DictationTranscriptCommand>
    {
    }
}
