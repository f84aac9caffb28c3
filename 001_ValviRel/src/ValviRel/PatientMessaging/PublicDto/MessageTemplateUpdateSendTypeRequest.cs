/*
 * Asks to switch one send type of a message template on or off; both fields are required.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.PatientMessaging.PublicDto
{
    public class MessageTemplateUpdateSendTypeRequest: MessageTemplateBase
    {
        [Required]
        public string SendType { get; set; }

        [Required]
        public bool? IsEnabled { get; set; }
    }
}
