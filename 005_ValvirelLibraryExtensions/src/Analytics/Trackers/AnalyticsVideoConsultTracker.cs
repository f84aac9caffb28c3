/*
 * Records video-consultation actions under the "VideoConsult" context, mixing short
 * action-and-object string events with a server-side structured event for room participant
 * changes. The send result chooses between success and failure events, and room reuse versus
 * creation chooses the action word.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{
  public class AnalyticsVideoConsultTracker : AnalyticsTrackerWithContextBase
  {
    public AnalyticsVideoConsultTracker(IAnalyticsTracker tracker) : base(tracker, "VideoConsult")
    {
    }

    public void TrackVideoConsultUITabClicked()
    {
      _Track("Clicked", "Tab");
    }

    public void TrackSentVideoConsult(bool sentSuccess, string failMessage, TimeSpan requestTime, int customMessageLength,
        int fullSmsMessageLength, 
        string consentLoadType, bool? hasConsented, 
        bool isDesktopConsultation, string deliveryMethod, bool isPartOfExistingTicket, 
        string emailDemographicsContext,
        bool changedContactDetails, string conversationId
      )
    {
      // sentSuccess picks the event. FailMessage goes through AddPropertyIfValueNotNull, while the
      // other values, including the nullable hasConsented, are added directly. Request time is
      // sent as a metric in milliseconds, so a TimeSpan of 1.5 seconds becomes 1500.
      _Track((sentSuccess ? Events.VideoConsultSentMessageSuccess : Events.VideoConsultSentMessageFailed).NameWithoutContext,
        AnalyticsProperties.Empty
          .AddPropertyIfValueNotNull("FailMessage", failMessage)
          .AddProperty("CustomMessageLength", customMessageLength)
          .AddProperty("FullSmsMessageLength", fullSmsMessageLength)
          .AddProperty("Consent Load Type", consentLoadType)
          .AddProperty("Has Consented", hasConsented)
          .AddProperty("IsDesktopConsultation", isDesktopConsultation)
          .AddProperty("DeliveryMethod", deliveryMethod)
          .AddProperty("IsPartOfExistingTicket", isPartOfExistingTicket)
          .AddProperty("EmailDemographicsContext", emailDemographicsContext)
          .AddProperty("Changed contact details", changedContactDetails)
          .AddMetric("RequestTimeMs", requestTime.TotalMilliseconds)
          .AddProperty("ConversationId", conversationId)
      );
    }

    public IAnalyticsTracker TrackEditedMessageBody(bool didEditMessage)
    {
      return _Track(didEditMessage ? "Edited" : "Did not Edit", "Message");
    }

    public void TrackVideoRoom(bool wasAlreadyOpen, string context, bool isDummy, bool isAutoCreated = false)
    {
      // The action is "Reused" when the room was already open, otherwise "Created"; isAutoCreated
      // defaults to false for callers that omit it.
      _Track((wasAlreadyOpen ? "Reused" : "Created"), @"Video Consultation room",
        AnalyticsProperties.Empty
          .AddProperty("Context", context)
          .AddProperty("AutoCreated", isAutoCreated)
          .AddProperty("Is Dummy", isDummy)
        );
    }

    public void TrackVideoConsultRoomEvent(string eventName, string meetingRoomId, int? orgId)
    {
      // A server event reported as a not-logged-in Patient, with the organisation id passed to
      // AddRudderStackUserOrganisationId and scope All. UpdateType prefixes the event name, so
      // "Joined" becomes "ParticipantJoined".
      _Track(
        UserAnalyticsEvent.CreateForServer(
          EventObjectName.VideoConsultation, EventAction.Update),
          AnalyticsProperties.CreateWithGlobalProperties(
              1, EventUserType.Patient, EventUserLoggedInStatus.NotLoggedIn
            )
            .AddRudderStackUserOrganisationId(orgId)
            .AddProperty(Properties.UpdateType, $"Participant{eventName}")
            .AddProperty(Properties.VideoConsultationId, meetingRoomId),
          AnalyticsTrackerScope.All
        );
    }
  }
}
