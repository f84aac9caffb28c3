using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Constants;

namespace valviRel.UI.Toolbar
{
    /// <summary>
    /// Which toolbar buttons and message-menu entries the workspace's features allow.
    /// </summary>
    public static class ToolbarButtonHelper
    {
        public static bool ShowPatientThreadButton(ImmutableArray<FeatureName> features) => features.IsFeatureEnabled(FeatureName.PatientThreadSMS);

        /// <summary>
        /// Internal users (those who can turn the internal tools on) see it whatever the workspace has.
        /// </summary>
        public static bool ShowUnifiedInboxButton(ImmutableArray<FeatureName> features, bool canChangeInternalToolsEnabled) =>
            canChangeInternalToolsEnabled || features.IsFeatureEnabled(FeatureName.ValvirelWebEmbeddedUnifiedInbox);

        public static bool ShowTriageRequest(ImmutableArray<FeatureName> features, bool hasOrgSelected) =>
            hasOrgSelected && features.IsFeatureEnabled(FeatureName.ValvirelPlusPatientTriage);

        public static bool ShowBatchMessage(ImmutableArray<FeatureName> features) => features.IsFeatureEnabled(FeatureName.WebBatchMessaging);

        public static bool ShowMessageProfessional(ImmutableArray<FeatureName> features) => features.IsFeatureEnabled(FeatureName.ExternalEmail);

        public static bool ShowCallPatient(ImmutableArray<FeatureName> features) => features.IsFeatureEnabled(FeatureName.Voip);

        public static bool ShowVideoCallPatient(ImmutableArray<FeatureName> features) => features.IsFeatureEnabled(FeatureName.VideoConsult);

        /// <summary>
        /// The message menu shows once an organisation is chosen and any of its entries is allowed.
        /// </summary>
        public static bool ShowMessageDropdown(ImmutableArray<FeatureName> features, bool hasOrgSelected) =>
            hasOrgSelected && (ShowTriageRequest(features, true) || ShowBatchMessage(features) || ShowMessageProfessional(features)
                               || ShowCallPatient(features) || ShowVideoCallPatient(features));

        public static bool ShowAmbientScribeButton(ImmutableArray<FeatureName> features) => features.IsFeatureEnabled(FeatureName.ValvirelScribeDesktop);

        /// <summary>
        /// Content search needs content to search.
        /// </summary>
        public static bool ShowSyneNorButton(ImmutableArray<FeatureName> features, bool anyReceptionContent) =>
            anyReceptionContent && features.IsFeatureEnabled(FeatureName.ReceptionStreaming);

        /// <summary>
        /// CombineInboxes hides the clinician messaging (Solvelin) button.
        /// </summary>
        public static bool ShowLegacySolvelin(ImmutableArray<FeatureName> features) =>
            features.IsFeatureEnabled(FeatureName.ExternalEmail) && !features.IsFeatureEnabled(FeatureName.CombineInboxes);
    }
}
