/*
 * Outbound error kinds for linked browser session requests, covering request limits, file checks
 * and medical record connection problems.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum ErrorType
    {
        RequestFailed,
        SubscriptionEnded,
        InvalidInput,
        TooManyParallelRequests,
        FileTooBig,
        FileTypeInvalid,
        MedicalRecordDisconnected,
        MedicalRecordError,
        MedicalRecordRequestNotSupported
    }
}
