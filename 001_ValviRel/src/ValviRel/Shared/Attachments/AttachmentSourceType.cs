/*
 * Lists where an attachment comes from: local file, medical record, record PDF, or template.
 */
namespace valviRel.Shared.Attachments
{
    public enum AttachmentSourceType
    {
        LocalFile,
        MedicalRecord,
        PatientRecordPdf,
        TemplateAttachment,
    }
}
