/*
 * Describes an attachment by numeric id, file name and size, all fixed at construction;
 * ScheduledMessageTemplate compares attachments on all three.
 */
namespace valviRel.Domain
{
    public class TemplateAttachment
    {
        public TemplateAttachment(int id, string fileName, long fileSize)
        {
            Id = id;
            FileName = fileName;
            FileSize = fileSize;
        }

        public int Id { get; }
        public string FileName { get; }
        public long FileSize { get; }
    }
}
