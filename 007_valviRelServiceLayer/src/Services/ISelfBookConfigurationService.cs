/*
 * Exposes self-book configuration. Server availability and cross-organisation slot types are
 * fetched asynchronously, as are the allowed weeks into the future. Link expiry, feature switches
 * and webview checks return synchronously.
 */
using System.Threading.Tasks;
using valviRel.Appointment.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Services
{
    public interface ISelfBookConfigurationService
    {
        Task<SelfBookAvailability> GetAvailabilityFromServer();
        int GetLinkExpiryInDays();
        bool IsSpecificClinicianPatientExperienceChoiceEnabled();
        bool IsCrossOrgBookingEnabled();
        bool IsSelfBookConfigurationWebview();
        bool IsSelfBookConfigurationWebviewOrganisation(int? organisationId);
        Task<SlotTypesAvailability> GetSlotTypesForCrossOrgBookingFromServer(string targetOdsCode);
        Task<int> GetSelfBookScheduleAllowedWeeksIntoFuture();
    }
}
