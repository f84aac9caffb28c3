/*
 * Sends analytics events for the ambient scribe feature: clicking its toolbar button, closing it,
 * saving to the record, and registering interest. The first three are desktop events built with
 * CreateForDesktop and an object type, while registering interest is a server event tied to a user
 * and workspace. Each method builds a global property set, adds its own values and calls the
 * inherited _Track with scope All. The base class here takes only the wrapped tracker, with no
 * context name.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{
    public class AnalyticsAmbientScribeTracker : AnalyticsTrackerBase
    {
        public AnalyticsAmbientScribeTracker(IAnalyticsTracker tracker) : base(tracker) { }

        /// <summary>
        /// This is the only method in the class whose logged-in status comes from a parameter,
        /// where false maps to NotLoggedIn. The ToolbarOption property is fixed to "AmbientScribe",
        /// alongside the patient-selected and redesigned-toolbar flags.
        /// </summary>
        public void TrackClickedToolbarButton(bool isMedicalRecordPatientSelected, bool isLoggedIn, bool isRedesignedToolbar)
        {
            _Track(UserAnalyticsEvent.CreateForDesktop(
                       objectName: EventObjectName.ToolbarOption,
                       objectType: EventObjectType.Button,
                       action: EventAction.Click),
                   AnalyticsProperties.CreateWithGlobalProperties(
                       2,
                       EventUserType.HealthcareProfessional,
                       isLoggedIn ? EventUserLoggedInStatus.LoggedIn : EventUserLoggedInStatus.NotLoggedIn)
                       .AddProperty(Properties.PatientSelected, isMedicalRecordPatientSelected)
                       .AddProperty(Properties.IsRedesignedToolbar, isRedesignedToolbar)
                       .AddProperty(Properties.ToolbarOption, "AmbientScribe"),
                   AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Sends only the global properties, with logged-in status fixed to LoggedIn.
        /// </summary>
        public void TrackClose()
        {
            _Track(UserAnalyticsEvent.CreateForDesktop(
                       objectName: EventObjectName.AmbientScribeClose,
                       objectType: EventObjectType.Button,
                       action: EventAction.Click),
                   AnalyticsProperties.CreateWithGlobalProperties(
                       1,
                       EventUserType.HealthcareProfessional,
                       EventUserLoggedInStatus.LoggedIn),
                   AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// HasError is the inverse of succeeded, so a failed save records true. ProductOrigin is
        /// fixed to "AmbientScribe", and the nullable anonymous patient id is passed as given to
        /// AddRudderStackAnonymousPatientId.
        /// </summary>
        public void TrackSaveToRecord(bool succeeded, string scribeConsultationId, bool isTestPatient, Guid? anonymousPatientId)
        {
            _Track(UserAnalyticsEvent.CreateForDesktop(
                        objectName: EventObjectName.SaveToRecord,
                        objectType: EventObjectType.Api,
                        action: EventAction.Call),
                   AnalyticsProperties.CreateWithGlobalProperties(
                       1,
                       EventUserType.HealthcareProfessional,
                       EventUserLoggedInStatus.LoggedIn)
                       .AddProperty(Properties.ProductOrigin, "AmbientScribe")
                       .AddProperty(Properties.HasError, !succeeded)
                       .AddProperty(Properties.ScribeConsultationId, scribeConsultationId)
                       .AddProperty(Properties.IsTestPatient, isTestPatient)
                       .AddRudderStackAnonymousPatientId(anonymousPatientId),
                   AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// The workspace id is recorded as the user's organisation id, and role code, national code
        /// and page origin are added with plain AddProperty.
        /// </summary>
        public void TrackUserRegisteredInterestForScribe(
            string applicationUserId,
            int workspaceId,
            string roleCode,
            string nationalCode,
            string pageOrigin)
        {
            _Track(UserAnalyticsEvent.CreateForServer(
                        objectName: EventObjectName.ScribeInterest,
                        action: EventAction.Create),
                   AnalyticsProperties
                       .CreateWithGlobalProperties(
                           1,
                           EventUserType.HealthcareProfessional,
                           EventUserLoggedInStatus.LoggedIn)
                       .AddRudderStackUserId(applicationUserId)
                       .AddRudderStackUserOrganisationId(workspaceId)
                       .AddProperty(Properties.OrganisationRoleCode, roleCode)
                       .AddProperty(Properties.OrganisationNationalCode, nationalCode)
                       .AddProperty(Properties.PageOrigin, pageOrigin),
                   AnalyticsTrackerScope.All);
        }
    }
}
