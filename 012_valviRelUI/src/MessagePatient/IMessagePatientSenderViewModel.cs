/*
 * Extends the base sender with the parts of a text message. The body and sign-off can be edited,
 * while the tail, the generated links and the letter-info brush are read-only.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared.Attachments;
using valviRel.UI.Shared;
using valviRel.UI.MessagePatient.Compose;
using System.Windows.Media;

namespace valviRel.UI.MessagePatient
{
    public interface IMessagePatientSenderViewModel : IPatientSenderViewModel
    {
        string TextMessageBody { get; set; }
        Brush TextMessageLetterInfoBrush { get; }
        string TextMessageTail { get; }
        string TextMessageGeneratedLinks { get; }
        string TextMessageSignoff { get; set; }
    }
}
