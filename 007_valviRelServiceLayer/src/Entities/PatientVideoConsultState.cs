/*
 * Holds a fixed snapshot of the state around a video consultation message. It carries the button
 * status, validations, consent, whether the consultation is on the desktop, the clinician's mobile
 * number, and the message in parts: generated header, video footer, body, links, sign-off and
 * tail. Unlike PatientFloreyState and PatientMessagesState, the button status is a plain property
 * with no app-origin stamping.
 */
using valviRel.Desktop.Shared.MessageValidation;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientVideoConsultState
    {
        public PatientVideoConsultState(
            AdviceButtonStatus buttonStatus,
            MessageValidations<MessageValidity> validations,
            CommunicationConsent communicationConsent,
            bool isDesktopConsultation,
            string clinicianMobileNumber,
            string messageGeneratedHeader,
            string messageGeneratedVideoFooter,
            string messageBody,
            string messageGeneratedLinks,
            string messageSignoff,
            string messageTail
        )
        {
            ButtonStatus = buttonStatus;
            Validations = validations;
            CommunicationConsent = communicationConsent;
            // IsDesktopConsultation and ClinicianMobileNumber are stored independently; the number
            // is neither checked nor formatted here.
            IsDesktopConsultation = isDesktopConsultation;
            ClinicianMobileNumber = clinicianMobileNumber;
            MessageGeneratedHeader = messageGeneratedHeader;
            MessageGeneratedVideoFooter = messageGeneratedVideoFooter;
            MessageBody = messageBody;
            MessageGeneratedLinks = messageGeneratedLinks;
            MessageSignoff = messageSignoff;
            MessageTail = messageTail;
        }

        public AdviceButtonStatus ButtonStatus { get; }
        public MessageValidations<MessageValidity> Validations { get; }
        public CommunicationConsent CommunicationConsent { get; }
        public bool IsDesktopConsultation { get; }
        public string ClinicianMobileNumber { get; }
        public string MessageGeneratedHeader { get; }
        public string MessageGeneratedVideoFooter { get; }
        public string MessageBody { get; }
        public string MessageGeneratedLinks { get; }
        public string MessageSignoff { get; }
        public string MessageTail { get; }
    }
}
