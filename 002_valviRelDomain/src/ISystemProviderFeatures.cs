/*
 * Reports the principal system's attachment support state and whether attachments can be saved.
 */
using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public interface ISystemProviderFeatures
    {
        PrincipalSystemFeatureSupportType GetAttachmentsFeatureState();

        bool CanSaveAttachments();
    }
}
