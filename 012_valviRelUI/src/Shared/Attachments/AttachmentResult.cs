using System.Collections.Immutable;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;

namespace valviRel.UI.Shared.Attachments
{
    /// <summary>
    /// One fetch of the clinical system's documents: whether attaching from it is enabled, and the
    /// documents listed (null when the feature is off or the list could not be fetched).
    /// </summary>
    public class AttachmentResult
    {
        public AttachmentResult(PrincipalSystemFeatureState featureState, ImmutableArray<ProviderAttachmentMetadata>? attachments)
        {
            FeatureState = featureState;
            Attachments = attachments;
        }

        public PrincipalSystemFeatureState FeatureState { get; }
        public ImmutableArray<ProviderAttachmentMetadata>? Attachments { get; }
    }
}
