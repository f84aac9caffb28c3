using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Inbound;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Outbound;
using Patient = valviRel.ServiceLayer.Services.AmbientScribe.Dto.Outbound.Patient;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers
{
    public interface IGetPatientContextHandler : IScribeMessageHandlerBase<GetPatientContextRequest, GetPatientContextResponse>
    {
    }
}
