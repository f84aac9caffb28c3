namespace valviRel.Shared.Xml.Altatec
{
    /// <summary>
    /// The GPSoC GetAttachmentData payload: the document's file name and its Base64 content.
    /// </summary>
    public class PayloadRoot
    {
        public string FileName { get; set; }
        public string FileData { get; set; }
    }
}
