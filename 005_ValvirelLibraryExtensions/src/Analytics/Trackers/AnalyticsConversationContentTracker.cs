/*
 * Reports server-side changes to conversation templates for an organisation, and passes the
 * context name "ConversationContent" to the base class. Both methods create a server patient event
 * on the template object. Each starts from the same global properties for a logged-in healthcare
 * professional, then adds template attributes and SNOMED code data. Each tags the event with a
 * user id that AnalyticsHelpers.ToStableOrganisationGuid derives from the organisation number,
 * plus that number as the organisation id, and sends it with scope All.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions.Analytics.Trackers;

namespace Valvirel.Library.Extensions.Analytics.Trackers {
    public class AnalyticsConversationContentTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsConversationContentTracker(IAnalyticsTracker tracker) : base(tracker, "ConversationContent")
        {
        }


        /// <summary>
        /// The caller supplies the action, so this one method covers whatever template operation is
        /// passed in. snomedCodeCount is recorded as given rather than counted from snomedCodes.
        /// attachmentSizeKb is cast to double before it is added, and productOrigin is added even
        /// when left at its null default.
        /// </summary>
        public void TrackTemplateRequestServer(
            EventAction action,
            int organisationId,
            string title,
            string templateLevel,
            string templateGroup,
            bool defaultPatientResponse,
            bool availableForIndividual,
            bool availableForBatch,
            ImmutableArray<string> snomedCodes,
            int snomedCodeCount,
            int countAttachment,
            long attachmentSizeKb,
            string productOrigin = null
            )
            => _Track(
                PatientAnalyticsEvent.CreateForServer(EventObjectName.Template,  action),
                AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.TemplateName, title)
                    .AddProperty(Properties.TemplateLevel, templateLevel)
                    .AddProperty(Properties.TemplateGroup, templateGroup)
                    .AddProperty(Properties.IsDefaultPatientResponse, defaultPatientResponse)
                    .AddProperty("isAvailableForIndividual", availableForIndividual)
                    .AddProperty("isAvailableForBatch", availableForBatch)
                    .AddProperty("snomedCodeList", snomedCodes)
                    .AddProperty(Properties.CountSnomedCode, snomedCodeCount)
                    .AddProperty(Properties.AttachmentSizeKb, (double)attachmentSizeKb)
                    .AddProperty(Properties.CountAttachment, countAttachment)
                    .AddProperty("productOrigin", productOrigin)
                    .AddRudderStackUserId(AnalyticsHelpers.ToStableOrganisationGuid(organisationId))
                    .AddRudderStackUserOrganisationId(organisationId)
                ,
                AnalyticsTrackerScope.All
            );

        /// <summary>
        /// Delete events record the template id, not the template level, attachments or product
        /// origin. workspaceId fills the role that organisationId has in the request method, giving
        /// both the organisation id and the stable GUID.
        /// </summary>
        public void TrackTemplateDeleteServer(int workspaceId, string title, int templateId, string templateGroup, bool defaultPatientResponse, bool availableForIndividual, bool availableForBatch, ImmutableArray<string> snomedCodes, int snomedCodeCount) {
            // The action is fixed to Delete here, whereas TrackTemplateRequestServer takes it from
            // its caller.
            _Track(
                PatientAnalyticsEvent.CreateForServer(EventObjectName.Template, EventAction.Delete),
                AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.TemplateName, title)
                    .AddProperty("templateId", templateId)
                    .AddProperty(Properties.TemplateGroup, templateGroup)
                    .AddProperty(Properties.IsDefaultPatientResponse, defaultPatientResponse)
                    .AddProperty("isAvailableForIndividual", availableForIndividual)
                    .AddProperty("isAvailableForBatch", availableForBatch)
                    .AddProperty("snomedCodeList", snomedCodes)
                    .AddProperty(Properties.CountSnomedCode, snomedCodeCount)
                    .AddRudderStackUserId(AnalyticsHelpers.ToStableOrganisationGuid(workspaceId))
                    .AddRudderStackUserOrganisationId(workspaceId)
                ,
                AnalyticsTrackerScope.All
            );
        }
            
    }
}
