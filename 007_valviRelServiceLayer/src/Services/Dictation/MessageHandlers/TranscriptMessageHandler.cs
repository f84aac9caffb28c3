/*
 * Pastes a dictated transcript into the focused application through the clipboard helper.
 * Transcript defaults to an empty string, so a message without text is caught by the emptiness
 * check instead of being pasted.
 */
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Services.Dictation.Dto;

namespace valviRel.ServiceLayer.Services.Dictation.MessageHandlers;

public class TranscriptMessageHandler(ISystemCalls systemCalls) :
    DictationMessageHandlerBase<DictationTranscriptCommand>,
    ITranscriptMessageHandler
{
    protected override Task HandleMessageCore(DictationTranscriptCommand request)
    {
        if (!request.Transcript.IsNullOrEmpty())
        {
            systemCalls.PasteTextUsingClipboard(request.Transcript);
        }

        return Task.CompletedTask;
    }
}
