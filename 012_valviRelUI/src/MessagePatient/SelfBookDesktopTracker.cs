/*
 * Sends analytics events for the desktop self-booking flow through the base class's _Track, under
 * the context "SolicitedAppointmentBooking". Each method pairs a fixed event name, object type and
 * action with a property set built by chained AddProperty calls. BookingAddStart,
 * BookingAddConfirm and BookingModalClose start from global properties with schema version 2. The
 * other events start from the base class's DefaultProperties. The class keeps no state of its own,
 * so its methods can be called in any order.
 */
namespace valviRel.UI.MessagePatient;

using System;
using Valvirel.Library.Extensions.Analytics;

public class SelfBookDesktopTracker : AnalyticsTrackerWithContextBase
{
    /// <summary>
    /// The context string is passed to the base class, which sends every event from this tracker
    /// under that name.
    /// </summary>
    public SelfBookDesktopTracker(IAnalyticsTracker tracker) : base(tracker, "SolicitedAppointmentBooking")
    {
    }

    public void TrackBookingAddStart(AnalyticPropertyValue.AppOrigin appOrigin, bool isWebview)
    {
        // Version 2 is passed positionally here but by the named schemaVersion argument in the
        // other two versioned events.
        const int version = 2;
        _Track(
            UserAnalyticsEvent.CreateForDesktop(
                "BookingAddStart",
                EventObjectType.Action,
                EventAction.Visit
            ),
            AnalyticsProperties.CreateWithGlobalProperties(
                version
            ).AddProperty(Properties.AppOrigin, appOrigin)
            .AddProperty(Properties.IsUsingWebView2, isWebview)
        );
    }

    /// <summary>
    /// The parameter type is Enum, so any enum type can be recorded as the appointment type.
    /// </summary>
    public void TrackSelectBookingAppointmentType(AnalyticPropertyValue.AppOrigin appOrigin, Enum appointmentType)
    {
        _Track(
            UserAnalyticsEvent.CreateForDesktop(
                "BookingAppointmentType",
                EventObjectType.FormOption,
                EventAction.Save
            ),
            DefaultProperties
            .AddProperty(Properties.AppOrigin, appOrigin)
            .AddProperty(Properties.AppointmentType, appointmentType)
        );
    }

    /// <summary>
    /// The support link is recorded together with the page and the appointment type it was clicked
    /// from.
    /// </summary>
    public void TrackClickBookingResource(AnalyticPropertyValue.AppOrigin appOrigin, string pageOrigin, Enum appointmentType, string supportLink)
    {
        _Track(
            UserAnalyticsEvent.CreateForDesktop(
                "BookingResource",
                EventObjectType.Link,
                EventAction.Visit
            ),
            DefaultProperties
            .AddProperty(Properties.AppOrigin, appOrigin)
            .AddProperty(Properties.PageOrigin, pageOrigin)
            .AddProperty(Properties.AppointmentType, appointmentType)
            .AddProperty(Properties.ResourceLink, supportLink)
        );
    }

    public void TrackSelectSlotType(AnalyticPropertyValue.AppOrigin appOrigin, Enum appointmentType, string slotName)
    {
        _Track(
            UserAnalyticsEvent.CreateForDesktop(
                "BookingSlotType",
                EventObjectType.FormElement,
                EventAction.Visit
            ),
            DefaultProperties
            .AddProperty(Properties.AppOrigin, appOrigin)
            .AddProperty(Properties.AppointmentType, appointmentType)
            .AddProperty(Properties.SlotName, slotName)
        );
    }

    /// <summary>
    /// errorReason is added whether or not hasError is true, so callers decide what to pass when
    /// there is no error.
    /// </summary>
    public void TrackSaveSlotAndNext(AnalyticPropertyValue.AppOrigin appOrigin, Enum appointmentType, string slotName, bool hasError, string errorReason)
    { 
        _Track(
            UserAnalyticsEvent.CreateForDesktop(
                "BookingSlotSave",
                EventObjectType.Action,
                EventAction.Visit
            ),
            DefaultProperties
            .AddProperty(Properties.AppOrigin, appOrigin)
            .AddProperty(Properties.AppointmentType, appointmentType)
            .AddProperty(Properties.SlotName, slotName)
            .AddProperty(Properties.HasError, hasError)
            .AddProperty(Properties.ErrorReason, errorReason)
        );
    }

    /// <summary>
    /// countClinicianGroupId and webView2Version go through AddPropertyIfValueNotNull, which the
    /// other properties do not, so leaving their defaults of null changes which properties are
    /// sent.
    /// </summary>
    public void TrackAddBookingLink(AnalyticPropertyValue.AppOrigin appOrigin, string pageOrigin, Enum appointmentType, string slotName, double timeTakenSec, int? countClinicianGroupId = null, string webView2Version = null)
    {
        const int version = 2;
        _Track(
            UserAnalyticsEvent.CreateForDesktop(
                "BookingAddConfirm",
                EventObjectType.Action,
                EventAction.Visit
            ),
            AnalyticsProperties.CreateWithGlobalProperties(
                schemaVersion: version
            ).AddProperty(Properties.AppOrigin, appOrigin)
            .AddProperty(Properties.PageOrigin, pageOrigin)
            .AddProperty(Properties.AppointmentType, appointmentType)
            .AddProperty(Properties.SlotName, slotName)
            .AddProperty(Properties.TimeTakenSec, timeTakenSec)
            .AddPropertyIfValueNotNull(Properties.CountClinicianGroupId, countClinicianGroupId)
            .AddPropertyIfValueNotNull(Properties.WebView2Version, webView2Version)
        );
    }

    /// <summary>
    /// Only AppOrigin is attached, on top of DefaultProperties.
    /// </summary>
    public void TrackRemoveBookingLink(AnalyticPropertyValue.AppOrigin appOrigin)
    {
        _Track(
            UserAnalyticsEvent.CreateForDesktop(
                "BookingLinkRemove",
                EventObjectType.Action,
                EventAction.Visit
            ),
            DefaultProperties
            .AddProperty(Properties.AppOrigin, appOrigin)
        );
    }

    /// <summary>
    /// Carries the same properties as BookingAddConfirm, except for the clinician group count.
    /// </summary>
    public void TrackClosedModal(AnalyticPropertyValue.AppOrigin appOrigin, string pageOrigin, Enum appointmentType, string slotName, double timeTakenSec, string webView2Version = null)
    {
        const int version = 2;
        _Track(
            UserAnalyticsEvent.CreateForDesktop(
                "BookingModalClose",
                EventObjectType.Action,
                EventAction.Visit
            ),
            AnalyticsProperties.CreateWithGlobalProperties(
                schemaVersion: version
            ).AddProperty(Properties.AppOrigin, appOrigin)
            .AddProperty(Properties.PageOrigin, pageOrigin)
            .AddProperty(Properties.AppointmentType, appointmentType)
            .AddProperty(Properties.SlotName, slotName)
            .AddProperty(Properties.TimeTakenSec, timeTakenSec)
            .AddPropertyIfValueNotNull(Properties.WebView2Version, webView2Version)
        );
    }
}
