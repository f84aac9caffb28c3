using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;

namespace valviRel.UI.Shared.Attachments
{
    /// <summary>
    /// What the clinical system offers for attaching: whether the feature is on for the patient
    /// and, when it is, the result of reading the patient's documents there (null when off).
    /// </summary>
    public class AttachmentResult
    {
        public AttachmentResult(PrincipalSystemFeatureState featureState, WrappedResult<ImmutableArray<ProviderAttachmentMetadata>?> attachments)
        {
            FeatureState = featureState;
            Attachments = attachments;
        }

        public PrincipalSystemFeatureState FeatureState { get; }
        public WrappedResult<ImmutableArray<ProviderAttachmentMetadata>?> Attachments { get; }
    }
}
