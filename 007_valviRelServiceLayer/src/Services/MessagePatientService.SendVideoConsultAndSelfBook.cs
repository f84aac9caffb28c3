/*
 * Sends a video consult or a self-book link for a ticket, and loads which onboarding features an
 * organisation should be notified about. Each send method prepares a failure result, runs its
 * private worker through PerformSafe with an error message and log level, then records the attempt
 * on the consultation state. The onboarding lookup maps active notifications to known feature
 * names.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using Serilog.Events;
using SessionKey = valviRel.Domain.SessionKey;

namespace valviRel.ServiceLayer.Services
{
    public partial class MessagePatientService : ServiceBase, IMessagePatientService
    {
        public async Task<WrappedResult<SendAdviceResult>> SendVideoConsult(
            SessionKey sessionKey,
            TicketIdentity ticketIdentity,
            IOneWayUpdateConsultationState consultationState
        )
        {
            var failValue = _CreateFailSendMessageResult("Could not send Video Consult");
            var result = await PerformSafe.PerformTask(
                () => _SendVideoConsult(sessionKey, ticketIdentity),
                failValue,
                "Error Sending Video Consult",
                LogEventLevel.Error
            );

            // Recorded after the awaited send, from the result itself, so failed attempts are
            // logged on the consultation state too.
            consultationState.AddAttemptedAction(ActionTypeSuccess.MapFromResult(AdviceType.VideoConsult, result));

            return result;
        }

        public async Task<WrappedResult<SendAdviceResult>> SendSelfBookLink(
            SessionKey sessionKey,
            TicketIdentity ticketIdentity,
            AnalyticPropertyValue.AppOrigin appOrigin,
            PatientThreadTicket patientThreadTicket,
            IOneWayUpdateConsultationState consultationState
        )
        {
            var failValue = _CreateFailSendMessageResult("Could not send Solicited Appointment Booking Link");
            var result = await PerformSafe.PerformTask(
                () => _SendSelfBookLink(sessionKey, ticketIdentity, appOrigin, patientThreadTicket),
                failValue,
                "Error Sending self-book Link",
                LogEventLevel.Error
            );

            consultationState.AddAttemptedAction(ActionTypeSuccess.MapFromResult(AdviceType.BookingLink, result));

            return result;
        }

        /// <summary>
        /// Only an exact true counts; if ShouldNotify is nullable, null is treated as inactive.
        /// </summary>
        private static bool IsActiveNotification(OnboardingNotification notification) => notification.ShouldNotify == true;

        private async Task<OnboardingState> GetOnboardingState(int orgId)
        {
            var response = await ApiClientResponseHandler.GetOnboardingNotificationsWithResponse(_apiClient, orgId);
            if (!response.Success)
            {
                // A failed call yields the empty state instead of throwing.
                return OnboardingState.Empty;
            }

            // A null Result or Notifications makes this null. Names FromString cannot map are
            // dropped by WhereNotNull, so active [known, unknown] gives one feature.
            var features = response.Result?.Notifications?
                .Where(IsActiveNotification)
                .Select(x => Features.FromString(x.Name))
                .WhereNotNull()
                .ToImmutableArray();

            // A successful response with no notifications still goes through FromLoaded, not
            // Empty.
            return OnboardingState.FromLoaded(features ?? ImmutableArray<FeatureName>.Empty);
        }
    }
}
