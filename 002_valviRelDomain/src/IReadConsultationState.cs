/*
 * Read-only view of one consultation's state: its session key, system context, patient
 * demographics, consultation items and patient advice status. Advice status and sent-advice action
 * sets can be observed as they change. HasChanged and GetLatestActionSuccess report on edits and
 * on the latest action.
 */
using System;
using System.Collections.Immutable;

using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public interface IReadConsultationState
    {
        ISessionKey SessionKey {get;}

        ISystemContext SystemContext {get;}

        IPatientDemographics PatientDemographics {get;}

        bool HasChanged();

        ImmutableArray<ConsultationItem> NonDefaultConsultationItems { get; }

        ImmutableArray<ConsultationItem> ConsultationItemsForLatestAction {get;}

        PatientAdviceStatus PatientAdviceStatus {get;}

        ActionTypeSuccess GetLatestActionSuccess();

        IObservable<PatientAdviceStatus> GetObservablePatientAdviceStatus(bool withInitialValue);

        IObservable<SentAdviceStateActionSet> GetObservableSentAdviceStatus(bool withInitialValue);

        IConsentRecord GetConsentPair();
    }
}
