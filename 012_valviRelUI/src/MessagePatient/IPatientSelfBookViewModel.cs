/*
 * Self-book sender: the text-message sender plus a send bar and an attachment link.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared.Attachments;

namespace valviRel.UI.MessagePatient
{
    public interface IPatientSelfBookViewModel : IMessagePatientSenderViewModel
    {
        ISendBarViewModel SendBar { get; }
        AttachmentViewModel AttachmentLink { get;  }
    }
}
