/*
 * Handles a collapse request by shrinking the dictation window to a fixed content height plus the
 * base class's title bar allowance. The resize is synchronous, so a completed task is returned.
 */
using System.Threading.Tasks;
using valviRel.Desktop.Shared.Constants;
using valviRel.ServiceLayer.Services.Dictation.Dto;
using valviRel.ServiceLayer.UIHelpers;

namespace valviRel.ServiceLayer.Services.Dictation.MessageHandlers;

public sealed class CollapseWindowMessageHandler(IWindowResizeService windowResizeService) :
    DictationMessageHandlerBase<CollapseDictationWindowMessageCommand>,
    ICollapseWindowMessageHandler
{
    private const int _height = 60;

    protected override Task HandleMessageCore(CollapseDictationWindowMessageCommand request)
    {
        // The window height is 60 + 22 = 82, so the 60-pixel content area sits below the title
        // bar.
        windowResizeService.ResizeWindow(WindowType.Dictation, height: _height + TitleBarHeight);
        return Task.CompletedTask;
    }
}
