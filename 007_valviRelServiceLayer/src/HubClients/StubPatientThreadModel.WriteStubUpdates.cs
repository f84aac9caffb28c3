/*
 * Simulates outbound SMS and email delivery on a patient thread by publishing each message as a
 * thread update, then publishing it again two seconds later marked "Delivered". For each message,
 * the ticket summary is looked up for the patient and the supplied ticket identity, or a new one
 * is created if none exists. The summary is cloned, its users and user groups are read, and the
 * message becomes an update message. That update is pushed through _OnNextThreadItem. The SMS and
 * email methods follow the same steps and differ only in message type and fallback ticket type.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;

namespace valviRel.ServiceLayer.HubClients {
    public partial class StubPatientThreadModel : IDisposable {
        #region WriteStubUpdates 

        private void WriteStubSMS(
            PatientThreadTicketModel ticketModel,
            TicketIdentity ticketIdentity,
            valviRel.Shared.Patient.PatientIdentity patientIdentity,
            valviRel.Shared.DTO.PatientThreadUser user,
            ImmutableArray<PatientThreadSMS> listOfSms) {
            void _WriteSms(PatientThreadSMS sms) {
                // The lookup uses the caller's ticketIdentity; only when nothing is found is a new
                // Sms summary built from this SMS's own Id, so each unmatched SMS gets its own
                // ticket identity.
                var ticketSummary = _TryGetExistingTicketDetails(ticketModel.Patient.PatientExternalIdentity, ticketIdentity)?.TicketSummary
                        ?? _CreateTicketSummary(new TicketIdentity { Type = TicketIdentityType.Sms, Id = sms.Id });

                var ticketSummaryClone = _Clone(ticketSummary);

                var (usersClone, userGroupsClone) = _GetReferenceUsersAndUserGroups(ticketSummaryClone);

                var updateMessage = sms.ToUpdate(ticketModel.Patient, usersClone.Add(user), userGroupsClone, ticketSummaryClone);

                // The clone's Identity is published, so a newly created summary's identity reaches
                // subscribers rather than the passed-in ticketIdentity.
                _OnNextThreadItem(patientIdentity, ticketSummaryClone.Identity, updateMessage);
            }

            // The first pass publishes every SMS with whatever delivery status it arrived with.
            listOfSms.ForEach(_WriteSms);

            Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(_ => listOfSms.ForEach(sms => {
                // The SMS is cloned before the status change, so the instances in listOfSms keep
                // their original status. The second write repeats the same lookup as the first.
                var clone = _Clone(sms);
                clone.Message.DeliveryStatus = "Delivered";
                clone.Message.DeliveryStatusUpdatedAt = DateTimeOffset.UtcNow;

                _WriteSms(clone);
            }));
        }

        private void WriteStubEmail(
            PatientThreadTicketModel ticketModel,
            TicketIdentity ticketIdentity,
            valviRel.Shared.Patient.PatientIdentity patientIdentity,
            valviRel.Shared.DTO.PatientThreadUser user,
            ImmutableArray<PatientThreadEmail> emails) {
            void _WriteEmail(PatientThreadEmail email) {
                var ticketSummary = _TryGetExistingTicketDetails(ticketModel.Patient.PatientExternalIdentity, ticketIdentity)?.TicketSummary
                        ?? _CreateTicketSummary(new TicketIdentity { Type = TicketIdentityType.PatientEmail, Id = email.Id });

                var ticketSummaryClone = _Clone(ticketSummary);

                var (usersClone, userGroupsClone) = _GetReferenceUsersAndUserGroups(ticketSummaryClone);

                var updateMessage = email.ToUpdate(ticketModel.Patient, usersClone.Add(user), userGroupsClone, ticketSummaryClone);

                _OnNextThreadItem(patientIdentity, ticketSummaryClone.Identity, updateMessage);
            }

            emails.ForEach(_WriteEmail);

            // The timer fires once, after two seconds, and republishes every email with the
            // delivery fields set.
            Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(_ => emails.ForEach(email => {
                var clone = _Clone(email);
                clone.Message.DeliveryStatus = "Delivered";
                clone.Message.DeliveryStatusUpdatedAt = DateTimeOffset.UtcNow;

                _WriteEmail(clone);
            }));
        }

        #endregion
    }
}
