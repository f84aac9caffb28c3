/*
 * Builds patient advice items from a system context, a sent-advice action set and the current
 * advice status.
 */
using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{

    public interface ISendAdviceItemGenerator
    {

        PatientAdviceItems BuildAdviceItems(ISystemContext systemContext, SentAdviceStateActionSet actionSet, PatientAdviceStatus adviceStatus);
    }
}
