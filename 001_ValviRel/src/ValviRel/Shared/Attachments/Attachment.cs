/*
 * Holds one attached file, which is either a template attachment known only by ids and size or a
 * file whose bytes are loaded. A loaded file gets its size from its byte length and a SHA-256
 * checksum computed on first read. A template attachment has no contents and no checksum. Renaming
 * or retyping builds a new instance through the loaded-file constructor.
 */
namespace valviRel.Shared.Attachments
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using Valvirel.Library.Extensions;

    public class Attachment
    {
        /// <summary>
        /// Set only when contents are non-empty; it stays null for template attachments and for
        /// empty or null contents, which makes Checksum null.
        /// </summary>
        private readonly Lazy<string> _checksum;

        /// <summary>
        /// Template path: no bytes are held, so Size comes from the caller's fileSize and no
        /// checksum exists. Id is built from the template attachment id, so 42 gives
        /// templateAttachment_42.
        /// </summary>
        private Attachment(
            int templateAttachmentId,
            int templateId,
            string fileName,
            long fileSize)
        {
            Type = AttachmentSourceType.TemplateAttachment;
            Id = $"templateAttachment_{templateAttachmentId}";
            TemplateAttachmentId = templateAttachmentId;
            TemplateId = templateId;
            FileName = fileName;
            Size = fileSize;

            // Takes the text after the last dot, so report.v2.pdf gives pdf. A name without a dot
            // gives the whole name, and a null name gives null.
            FileExtension = fileName?.Split('.').LastOrDefault();
        }

        public static Attachment CreateWithLoadedAttachments(AttachmentSourceType type, string id, string fileName, byte[] contents, DateTimeOffset? fileCreatedAt)
        {
            return new Attachment(type, id, fileName, contents, fileCreatedAt);
        }

        public Attachment(
            AttachmentSourceType type,
            string id,
            string fileName,
            byte[] contents,
            DateTimeOffset? fileCreatedAt)
        {
            Type = type;
            Id = id;
            FileName = fileName;
            Contents = contents;
            FileCreatedAt = fileCreatedAt;

            // Null contents count as size zero, which skips the checksum below.
            Size = contents?.Length ?? 0;

            if (Size > 0)
            {
                // The hash is deferred until Checksum is first read.
                _checksum = LazyHelper.Create(
                    () =>
                    {
                        using (HashAlgorithm sha = SHA256.Create())
                        {
                            // BitConverter.ToString writes uppercase hex pairs joined by dashes,
                            // such as 0A-1B-..., not a plain hex string.
                            return BitConverter.ToString(sha.ComputeHash(contents));
                        }
                    },
                    true);
            }

            FileExtension = fileName?.Split('.').LastOrDefault();
        }

        public static Attachment CreateFromTemplate(
            int templateAttachmentId,
            int templateId,
            string fileName,
            long fileSize)
        {
            return new Attachment(templateAttachmentId, templateId, fileName, fileSize);
        }

        public AttachmentSourceType Type { get; }

        public string Id { get; }

        public int? TemplateAttachmentId { get; }

        public int? TemplateId { get; }

        public string FileName { get; }

        public long Size { get; }

        public byte[] Contents { get; }

        public DateTimeOffset? FileCreatedAt { get; }

        public string FileExtension { get; }

        /// <summary>
        /// Null when no checksum was set up; otherwise the first read hashes the whole contents.
        /// </summary>
        public string Checksum => _checksum?.Value;

        /// <summary>
        /// Rebuilds through the loaded-file constructor, so Size and Checksum come from Contents
        /// again. TemplateAttachmentId and TemplateId are not carried over.
        /// </summary>
        public Attachment WithNewName(string fileName)
        {
            return new Attachment(Type, Id, fileName, Contents, FileCreatedAt);
        }

        /// <summary>
        /// Same rebuild as WithNewName, but it also replaces Type.
        /// </summary>
        public Attachment WithTypeAndName(AttachmentSourceType type, string fileName)
        {
            return new Attachment(type, Id, fileName, Contents, FileCreatedAt);
        }

        /// <summary>
        /// LocalFile and MedicalRecord count as uploaded by the user and TemplateAttachment does
        /// not; any other value throws ArgumentException.
        /// </summary>
        public static bool TypeIsUploadedByUser(AttachmentSourceType type)
        {
            switch (type)
            {
                case AttachmentSourceType.LocalFile:
                case AttachmentSourceType.MedicalRecord:
                    return true;
                case AttachmentSourceType.TemplateAttachment:
                    return false;
                default:
                    throw new ArgumentException(
                        $"Unexpected {nameof(AttachmentSourceType)}: {type}");
            }
        }
    }
}
