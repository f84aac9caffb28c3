/*
 * Switches one message template send type on or off.
 */
namespace valviRel.Shared.DTO
{
    public class MessageTemplateSendTypeUpdate
    {
        public MessageTemplateSendType SendType { get; set; }

        public bool IsEnabled { get; set; }
    }
}
