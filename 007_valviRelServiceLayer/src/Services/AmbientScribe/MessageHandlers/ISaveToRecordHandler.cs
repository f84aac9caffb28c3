

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers
{
    public interface ISaveToRecordHandler : IScribeMessageHandlerBase<SaveToRecordRequest, SaveToRecordResponse>
    {
    }
}
