using Valvirel.Desktop.PublicDto;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Inbound;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Outbound;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers
{
    public interface ISendTestModeEmailToAdminMessageHandler : IScribeMessageHandlerBase<SendTestModeEmailToAdminRequest, SendTestModeEmailToAdminResponse>
    {
    }
}
