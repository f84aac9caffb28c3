using valviRel.Shared.DTO.AmbientScribe;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers
{
    public interface ISaveToRecordHandler : IScribeMessageHandlerBase<SaveToRecordRequest, SaveToRecordResponse>
    {
    }
}
