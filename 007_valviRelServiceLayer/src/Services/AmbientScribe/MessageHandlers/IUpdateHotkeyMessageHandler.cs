using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Inbound;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers
{
    public interface IUpdateHotkeyMessageHandler : IScribeMessageHandlerBase<UpdateHotkeyMessageCommand>
    {
    }
}
