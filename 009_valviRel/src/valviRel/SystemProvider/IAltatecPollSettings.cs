/*
 * Poll intervals for the Altatec provider: the inherited patient poll, plus separate TimeSpans for
 * process checks, slot sessions, slots, sent-in lists and each patient review task.
 */
using System;

namespace valviRel.SystemProvider
{
    public interface IAltatecPollSettings : IPrincipalSystemPollSettingsBase
    {
        TimeSpan ProcessPollInterval { get; }

        TimeSpan SlotSessionPoll{ get; }
        TimeSpan SlotPoll { get; }
        TimeSpan SentInPoll { get; }

        TimeSpan PatientReviewPatientSequence { get; }
        TimeSpan PatientReviewDemographics { get; }
        TimeSpan PatientReviewMedicalRecord { get; }

        TimeSpan PatientReviewChangedDemographics { get; }
        TimeSpan PatientReviewChangedMedicalRecord { get; }
    }
}
