/*
 * Helpers that turn thread users, message templates, invite flags and medical-record items into
 * the status and state values the patient thread service uses. The user-status builder combines
 * earlier statuses with the current user, and stamps each result with the time from _systemCalls.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.MedicalRecord;

// ReSharper disable HeapView.ClosureAllocation
// ReSharper disable HeapView.DelegateAllocation
// ReSharper disable HeapView.BoxingAllocation
namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
    {
        private partial class SummaryModel : IDisposable
        {
            private PatientThreadUserStatus ToUserStatus(
                PatientThreadUser user,
                ImmutableArray<PatientThreadUserStatus> existList,
                PatientThreadUser currentUser)
            {
                var existing = existList.FirstOrDefault(x => x.User.EqualsSafe(user));
                var isCurrentUser = user.EqualsSafe(currentUser);

                // With no earlier entry, the current user counts as Online and anyone else as
                // Offline. An earlier entry's status is kept, even for the current user.
                var status = existing == null
                    ? isCurrentUser ? UserStatusType.Online : UserStatusType.Offline
                    : existing.Status;
                var machineContext = existing?.MachineContext;

                return new PatientThreadUserStatus(user, isCurrentUser, _systemCalls.DateTimeOffsetNow, status, machineContext);
            }
        }

        /// <summary>
        /// Only an Organisation-sourced template whose title equals _vaccineTemplateTitle exactly
        /// counts. Templates with that title from any other source are ignored.
        /// </summary>
        private static bool HasVaccineTemplate(ImmutableArray<CustomMessageTemplate> templates) =>
            templates.Any(x => x.Source == MessageTemplateSource.Organisation &&
                               x.Title == _vaccineTemplateTitle);

        /// <summary>
        /// A recorded invite replaces mr with NoShow; otherwise mr passes through unchanged.
        /// </summary>
        private static BehaviourChangeState ToBehaviourChangeState(bool hadInvite, BehaviourChangeState mr) =>
            hadInvite ? BehaviourChangeState.NoShow : mr;

        private static CodedTerm ToImmunisationTerm(Immunisation immunisation) => immunisation.CodedTerm;

        private static CodedTerm ToMedicationTerm(Medication medication) => medication.CodedItem;
    }
}
