/*
 * Handles an expand request by growing the dictation window to a fixed content height plus the
 * base class's title bar allowance. The resize is synchronous, so a completed task is returned.
 */
using System.Threading.Tasks;
using valviRel.Desktop.Shared.Constants;
using valviRel.ServiceLayer.Services.Dictation.Dto;
using valviRel.ServiceLayer.UIHelpers;

namespace valviRel.ServiceLayer.Services.Dictation.MessageHandlers;

public sealed class ExpandWindowMessageHandler(IWindowResizeService windowResizeService) :
    DictationMessageHandlerBase<ExpandDictationWindowMessageCommand>,
    IExpandWindowMessageHandler
{
    private const int _height = 420;

    protected override Task HandleMessageCore(ExpandDictationWindowMessageCommand request)
    {
        // The window height is 420 + 22 = 442, which leaves 420 pixels of content below the title
        // bar.
        windowResizeService.ResizeWindow(WindowType.Dictation, height: _height + TitleBarHeight);
        return Task.CompletedTask;
    }
}
