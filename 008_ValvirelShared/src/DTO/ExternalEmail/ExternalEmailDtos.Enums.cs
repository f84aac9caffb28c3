/*
 * Enums for external email events, attachment origins and message direction; the last two start
 * with None, their zero default.
 */
namespace valviRel.Shared.DTO.ExternalEmail
{
  public enum EventType
  {
    Assigned,
    Archived,
    Unarchived
  }

  public enum ExternalEmailAttachmentSource
  {
    None,
    LocalFile,
    MedicalRecord,
    DocumentStorage,
    PatientRecordPdf
  }

  public enum ExternalEmailMessageType
  {
    None,
    Outgoing,
    Incoming
  }
}
