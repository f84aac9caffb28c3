/*
 * Pairs an attachment path with an XML string, both stored unchecked by the constructor and
 * read-only afterward.
 */
namespace valviRel.SystemProvider.Mock
{
    public class FileRecordParams
    {
        public FileRecordParams(string attachmentPath, string xml)
        {
            AttachmentPath = attachmentPath;
            XML = xml;
        }

        public string AttachmentPath { get; }
        
        public string XML { get; }
    }
}
