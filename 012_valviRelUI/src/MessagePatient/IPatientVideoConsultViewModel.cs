/*
 * Video consult sender: adds clinician info, a spinner, an attachment link and a send bar.
 * SmartPhoneChecked and DesktopChecked are independent settable flags, so the contract allows
 * both, either or neither to be set.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.PatientServices;
using valviRel.UI.Shared.Attachments;

namespace valviRel.UI.MessagePatient
{
    public interface IPatientVideoConsultViewModel : IMessagePatientSenderViewModel
    {
        PatientAdviceDetailsViewModel ClinicianInfo { get; }
        bool ShowSpinner { get; set; }
        bool SmartPhoneChecked { get; set; }
        bool DesktopChecked { get; set; }
        AttachmentViewModel AttachmentLink { get; }
        ISendBarViewModel SendBar { get; }
    }
}
