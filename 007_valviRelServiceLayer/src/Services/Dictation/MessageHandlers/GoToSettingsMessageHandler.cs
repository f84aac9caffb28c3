/*
 * Handles a settings request by logging it, getting the settings URL provider for the "dictaphone"
 * key from the factory, and passing that provider to the window launcher. All of the work runs
 * synchronously before the completed task is returned.
 */
using System.Threading.Tasks;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Services.Dictation.Dto;
using Serilog;

namespace valviRel.ServiceLayer.Services.Dictation.MessageHandlers;

public class GoToSettingsMessageHandler(
    IWebViewUrlProviderFactory urlProviderFactory,
    IWindowLauncherService windowLauncherService) :
    DictationMessageHandlerBase<GoToSettingsCommand>,
    IGoToSettingsMessageHandler
{
    protected override Task HandleMessageCore(GoToSettingsCommand message)
    {
        Log.Information("[Dictation] Opening Scribe settings");
        windowLauncherService.LaunchScribeSettings(urlProviderFactory.GetScribeSettingsUrlProvider("dictaphone"));
        return Task.CompletedTask;
    }
}
