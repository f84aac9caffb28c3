/*
 * Holds the content of a video consultation message as an immutable value and builds the
 * patient-facing text for it. Each With method returns a new instance with one field replaced.
 * GenerateMessage joins body, a video link line, sign-off and organisation name, and GetValidation
 * checks that text's length with an example URL before checking the clinician mobile number and
 * the body.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;


namespace valviRel.Domain
{


    public class PatientAdviceVideoConsult
    {
        /// <summary>
        /// Starting value: not a desktop consultation, with empty mobile number, body and sign-off.
        /// </summary>
        public static PatientAdviceVideoConsult Empty { get; } = new PatientAdviceVideoConsult(false, string.Empty, string.Empty, string.Empty);

        /// <summary>
        /// The verbatim string contains a line break before its closing quote, so the template ends
        /// with a newline.
        /// </summary>
        public const string DefaultTemplateBody = @"I'm ready to start our consultation via video. Please enable audio and video. Click the link below to join and wait for me to connect.
";

        public PatientAdviceVideoConsult(bool isDesktopConsultation, string clinicianMobileNumber, string messageBody, string messageSignoff)
        {
            IsDesktopConsultation = isDesktopConsultation;
            ClinicianMobileNumber = clinicianMobileNumber;
            MessageBody = messageBody;
            MessageSignoff = messageSignoff;
        }
        public bool IsDesktopConsultation { get; }
        public string ClinicianMobileNumber { get; }
        public string MessageBody { get; }
        public string MessageSignoff { get; }

        public PatientAdviceVideoConsult WithMessageBody(string messageBody) => new PatientAdviceVideoConsult(IsDesktopConsultation, ClinicianMobileNumber, messageBody, MessageSignoff);
        public PatientAdviceVideoConsult WithMessageSignoff(string messageSignoff) => new PatientAdviceVideoConsult(IsDesktopConsultation, ClinicianMobileNumber, MessageBody, messageSignoff);
        public PatientAdviceVideoConsult WithClinicianMobileNumber(string clinicianMobileNumber) => new PatientAdviceVideoConsult(IsDesktopConsultation, clinicianMobileNumber, MessageBody, MessageSignoff);
        public PatientAdviceVideoConsult WithIsDesktopConsultation(bool isDesktopConsultation) => new PatientAdviceVideoConsult(isDesktopConsultation, ClinicianMobileNumber, MessageBody, MessageSignoff);

        /// <summary>
        /// Validation must be done based on the current state and not from PatientAdviceModel, as if None didn't have Tag then it doesn't bubble up to PatientAdviceModel
        /// That could happen if a user goes SMS->Email->Self Book Link->Video->None
        /// </summary>
        public MessageValidations<MessageValidity> GetValidation(OrganisationIdentity organisation, IPatientDemographics 
            patientDemographics, PatientAdviceStatus adviceStatus, int messageCharacterLimit)
        {
            // The delivery channel taken from the advice status decides how the character limit is
            // applied.
            var result = PatientAdviceValidityHelper.GetCharacterCountValidation(GenerateMessage(organisation, useExampleUrl: true), adviceStatus.MessageDelivery,
                 messageCharacterLimit);

            // Desktop consultations skip every mobile number check, as no clinician phone is used.
            if (IsDesktopConsultation == false)
            {
                var errorType = MessageValidityType.InvalidClinicianMobile;

                // A number counted as not applicable by IsNA skips the UK format check; any other
                // value must be a valid UK mobile.
                if (MobileNumberHelper.IsNA(ClinicianMobileNumber) == false && MobileNumberHelper.IsValidUkMobileNumber(ClinicianMobileNumber) == false)
                {
                    result.Add(new MessageValidity(errorType, "Please enter your UK mobile number"));
                }

                // A blank number skips the comparisons below, though it can still fail the format
                // check above.
                if (ClinicianMobileNumber.IsNullEmptyOrWhiteSpace() == false)
                {
                    // The number sent to the patient is checked first; the medical record mobile
                    // is checked only if that check passes, so at most one of these two errors is
                    // added.
                    if (MobileNumberHelper.ConsiderEqual(ClinicianMobileNumber, adviceStatus.SMSNumber) == true)
                    {
                        result.Add(new MessageValidity(errorType, "Your mobile number cannot be the same as the Patient's number"));
                    }
                    else if (MobileNumberHelper.ConsiderEqual(ClinicianMobileNumber, patientDemographics.Contact.GetMobilePhoneNumber()) == true)
                    {
                        result.Add(new MessageValidity(errorType, "Your mobile number cannot be the same as the mobile number in the Patient's MedicalRecord"));
                    }
                }
            }

            // Whitespace-only bodies count as empty, matching GenerateMessage.
            if (MessageBody.IsNullEmptyOrWhiteSpace() == true)
            {
                result.Add(new MessageValidity(MessageValidityType.NoContent, null));
            }

            return result;
        }

        public string GenerateMessage(OrganisationIdentity organisation, bool useExampleUrl)
        {
            // A blank body makes the whole message empty, so no link or sign-off is sent.
            if (MessageBody.IsNullEmptyOrWhiteSpace())
            {
                return string.Empty;
            }

            var body = MessageBody;
            var link = GenerateMessageLink(useExampleUrl);
            var signoff = MessageSignoff;
            var tail = GenerateMessageTail(organisation);

            var message = MessageRenderer.RenderSections(new string[]{
                body,
                link,
                signoff,
                tail });
            // An empty character array makes TrimEnd remove trailing white space, for example from
            // a null or blank tail.
            message = message.TrimEnd(new char[0]);

            return message;
        }

        /// <summary>
        /// Unlike the self-book link, this link line takes no expiry or respond option.
        /// </summary>
        public static string GenerateMessageLink(bool useExampleUrl)
        {
            var link = PatientMessageBuilder.BuildVideoLinkLine(LinkLineGenerator.GenerateVideoConsultLinkText(useExampleUrl));
            return PatientMessageBuilder.GenerateLinkSectionWithNewlineSpacing(link);
        }

        /// <summary>
        /// Public here, unlike the self-book equivalent; a null organisation gives a null tail.
        /// </summary>
        public static string GenerateMessageTail(OrganisationIdentity organisation) => organisation == null ? null : organisation.Name.TrimSafe();

        /// <summary>
        /// Compares all four fields with ordinal string equality; a null other is never equal.
        /// </summary>
        public bool AreSameContent(PatientAdviceVideoConsult other)
            => other != null
                && this.ClinicianMobileNumber == other.ClinicianMobileNumber
                && this.MessageBody == other.MessageBody
                && this.MessageSignoff == other.MessageSignoff
                && this.IsDesktopConsultation == other.IsDesktopConsultation;
    }
}
