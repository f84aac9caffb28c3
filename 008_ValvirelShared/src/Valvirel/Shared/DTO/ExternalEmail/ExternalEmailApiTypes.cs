/*
 * Request and response shapes for asking whether an email address has an auto-reply, with a
 * nullable organisation id.
 */
namespace valviRel.Shared.DTO.ExternalEmail
{
    public class ExternalEmailGetAutoReplyRequest
    {
        public int? ValviRelOrgId { get; set; }
        public string Email { get; set; }
    }

    public class ExternalEmailGetAutoReplyResponse
    {
        public bool? HasAutoReply { get; set; }
        public ExternalEmailAutoReply AutoReply { get; set; }
    }
}
