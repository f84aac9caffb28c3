using valviRel.ServiceLayer.Services.Dictation.Dto;

namespace valviRel.ServiceLayer.Services.Dictation.MessageHandlers
{
    public interface ICollapseWindowMessageHandler : IDictationMessageHandlerBase<CollapseDictationWindowMessageCommand>
    {
    }
}
