/*
 * Declares the asynchronous entry point that writes a batch of patient thread items for one
 * conversation to a patient's record, with optional attachment creation and SNOMED codes,
 * reporting failure as a WriteToRecordError.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services.WriteToRecord;

namespace valviRel.ServiceLayer.Interfaces.WriteToRecord
{
    public interface IPatientThreadWriteToRecordOrchestrator
    {
        Task<Result<WriteToRecordError>> WriteItemsToRecord(OrgId orgId, PatientKey patientKey,
            IReadOnlyCollection<PatientThreadItem> items, bool createAttachments, IReadOnlyCollection<string> snomedCodes, 
            ConversationIdentity conversationIdentity);
    }
}
