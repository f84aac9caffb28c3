/*
 * Organisation-level push client built on IHubClient. It exposes one observable stream per kind of
 * server push: disconnect requests, organisation and machine status changes, and patient thread
 * items, typing and active-thread events. Further streams carry user group changes, work-available
 * notices for demographics, record view, write to record, appointment booking, cancelling and
 * self-booking, reconnect data, conversation updates and remaining feature usage.
 */
using System;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.HubClients
{
    public interface IOrganisationClientPush : IHubClient
    {
        IObservable<Unit> GetObservableRequestedDisconnect();
        IObservable<OrganisationChange> GetObservableOrganisationChanges();
        IObservable<Shared.DTO.MachineConnectedStatus> GetObservableMachineStatusChanges();
        IObservable<Valvirel.Ticket.PublicDto.PatientThreadItemUpdate> GetObservablePatientThreadItems();
        IObservable<Valvirel.Ticket.PublicDto.NoteTypingReceive> GetObservablePatientThreadTyping();
        IObservable<Valvirel.Ticket.PublicDto.ThreadActiveReceive> GetObservableThreadActive();
        IObservable<PatientThreadUserGroupChanged> GetObservableUserGroupChanged();
        IObservable<PatientDemographicsSyncWork> GetObservablePatientDemographicWorkToDo();
        IObservable<PatientRecordViewWorkAvailable> GetObservableRecordViewWorkAvailable();
        IObservable<valviRel.GpClinicalSystem.PublicDto.WriteToRecordWorkAvailable> GetObservableWriteToRecordWorkAvailable();
        IObservable<valviRel.GpClinicalSystem.PublicDto.FetchDemographicsWorkAvailable> GetObservableFetchDemographicsWorkAvailable();
        IObservable<valviRel.Appointment.PublicDto.AppointmentBookWorkAvailable> GetObservableAppointmentBookWorkAvailable();
        IObservable<valviRel.Appointment.PublicDto.AppointmentCancelWorkAvailable> GetObservableAppointmentCancelWorkAvailable();
        /// <summary>
        /// Despite the method name, this stream carries SelfBookScrapeWorkAvailable items.
        /// </summary>
        IObservable<valviRel.Appointment.PublicDto.SelfBookScrapeWorkAvailable> GetObservableBookableAppointmentBookWorkAvailable();
        IObservable<valviRel.Appointment.PublicDto.SelfBookPatientBookingWorkAvailable> GetObservableSelfBookPatientBookingWorkAvailable();
        /// <summary>
        /// Reconnect data arrives split across four streams for settings, content version, users
        /// and inbox. A consumer needing all parts must subscribe to each.
        /// </summary>
        IObservable<HubReconnectDataSettings> GetObservableHubReconnectDataSettings();
        IObservable<HubReconnectDataContentVersion> GetObservableHubReconnectDataContentVersion();
        IObservable<HubReconnectDataUsers> GetObservableHubReconnectDataUsers();
        IObservable<HubReconnectDataInbox> GetObservableHubReconnectDataInbox();
        IObservable<ConversationUpdate> GetObservableConversationChanges();
        IObservable<FeatureUsageRemaining> GetObservableFeatureUsageRemaining();
    }
}
