using System.Threading.Tasks;
using valviRel.Appointment.PublicDto;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using Valvirel.Ticket.PublicDto;

namespace valviRel.Desktop.Shared.Interfaces
{
    /// <summary>
    /// The methods the organisation hub calls on the desktop client; the client binds each one by
    /// its name to the stream of its payload.
    /// </summary>
    public interface IPracticeHubDesktopClient
    {
        Task RequestClientDisconnect();
        Task OrganisationEntityChanged(OrganisationChange change);
        Task OnMachineChangeStatus(MachineConnectedStatus status);
        Task OnPatientThreadItemChanged(PatientThreadItemUpdate update);
        Task OnPatientThreadNoteTyping(NoteTypingReceive typing);
        Task OnThreadActive(ThreadActiveReceive threadActive);
        Task OnUserGroupChanged(PatientThreadUserGroupChanged change);
        Task PatientDemographicWorkRequested(PatientDemographicsSyncWork work);
        Task NotifyRecordAccessWorkAvailable(PatientRecordViewWorkAvailable work);
        Task NotifyWriteToRecordWorkAvailable(WriteToRecordWorkAvailable work);
        Task NotifyFetchDemographicsWorkAvailable(FetchDemographicsWorkAvailable work);
        Task NotifyAppointmentBookWorkAvailable(AppointmentBookWorkAvailable work);
        Task NotifyAppointmentCancelWorkAvailable(AppointmentCancelWorkAvailable work);
        Task NotifyBookableAppointmentBookWorkAvailable(SelfBookScrapeWorkAvailable work);
        Task NotifyAppointmentPatientBookingWorkAvailable(SelfBookPatientBookingWorkAvailable work);
        Task OnLatestHubConnect(HubReconnectData data);
        Task OnLatestHubConnectSettings(HubReconnectDataSettings data);
        Task OnLatestHubConnectContentVersion(HubReconnectDataContentVersion data);
        Task OnLatestHubConnectUsers(HubReconnectDataUsers data);
        Task OnLatestHubConnectInbox(HubReconnectDataInbox data);
        Task OnEmailItemChanged(ConversationUpdate update);
        Task NotifyFeatureUsageRemainingCount(FeatureUsageRemaining remaining);
    }
}
