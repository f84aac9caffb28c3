using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.MedicalRecord;

namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    /// <summary>
    /// A clinician email template, with the codes written to the record when it is used.
    /// </summary>
    public class Template
    {
        private static readonly string[] _mergeFields = { "%PATIENT_PHONE_NUMBER%", "%PATIENT_ADDRESS%", "%GP_PHONE_NUMBER%", "%GP_ADDRESS%" };

        public Template(string id, string title, string content, TemplateType type, ImmutableArray<MedicalCodeIdentity> medicalCodes, UseCase? useCase = null)
        {
            Id = id;
            Title = title;
            Content = content;
            Type = type;
            MedicalCodes = medicalCodes.IsDefault ? ImmutableArray<MedicalCodeIdentity>.Empty : medicalCodes;
            UseCase = useCase;
        }

        public string Id { get; }
        public string Title { get; }
        public string Content { get; }
        public TemplateType Type { get; }
        public ImmutableArray<MedicalCodeIdentity> MedicalCodes { get; }
        public UseCase? UseCase { get; }

        public bool HasMergeField => Content != null && _mergeFields.Any(Content.Contains);
    }
}
