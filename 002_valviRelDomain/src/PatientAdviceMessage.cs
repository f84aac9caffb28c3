/*
 * Holds the content of a patient advice message as an immutable value, and renders and validates
 * it. GenerateMessage joins the body, link lines, sign-off and organisation name. GetValidation
 * counts characters on a version rendered with example URLs, then adds checks on content, date of
 * birth, template completeness and uploads. Each With method returns a new copy with one value
 * replaced. Every With method except WithMessageEditState also marks the copy as modified by the
 * user.
 */
using System;
using System.Collections.Immutable;
using valviRel.Desktop.Shared.MessageValidation;
using Valvirel.Library.Extensions;
using valviRel.Shared.Attachments;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;


namespace valviRel.Domain {
    public class PatientAdviceMessage {
        public PatientAdviceMessage(
            string messageBody,
            string messageSignoff,
            PatientAdviceLink link,
            IMessageTemplate lastMessageTemplate,
            bool shouldAllowPatientResponse,
            Assignee assignee,
            DocumentTracker documentTracker,
            MessageEditState messageEditState)
        {
            MessageBody = messageBody;
            MessageSignoff = messageSignoff;
            Link = link;
            LastMessageTemplate = lastMessageTemplate;
            ShouldAllowPatientResponse = shouldAllowPatientResponse;
            Assignee = assignee;
            DocumentTracker = documentTracker;
            MessageEditState = messageEditState;
        }
        
        /// <summary>
        /// The starting value has a blank body and sign-off, no link, template or assignee, and
        /// responses off. It uses the empty document tracker and is marked unmodified.
        /// </summary>
        public static PatientAdviceMessage Empty { get; } = new PatientAdviceMessage(
            string.Empty,
            string.Empty,
            null,
            null,
            false,
            null,
            DocumentTracker.Empty,
            MessageEditState.UnmodifiedByUser);

        public MessageEditState MessageEditState { get; }
        public string MessageBody { get; }
        public string MessageSignoff { get; }
        public PatientAdviceLink Link { get; }
        public IMessageTemplate LastMessageTemplate { get; }
        public bool ShouldAllowPatientResponse { get; }
        public Assignee Assignee { get; }
        public DocumentTracker DocumentTracker { get; }

        /// <summary>
        /// Validations accumulate: the character-count result comes first, and every failing check
        /// below is added to it, so one message can report several problems. The message is
        /// rendered with the example URL for the count.
        /// </summary>
        public MessageValidations<MessageValidity> GetValidation(
            OrganisationIdentity organisation,
            IPatientDemographics patientDemographics,
            PatientAdviceMessageDelivery delivery,
            int messageCharacterLimit) {
            var characterCountValidity = PatientAdviceValidityHelper.GetCharacterCountValidation(
                GenerateMessage(organisation, true), delivery, messageCharacterLimit);

            // NoContent is added only when there is no body text, no link and no documents; any
            // one of these is enough content.
            if (MessageBody.IsNullEmptyOrWhiteSpace() && Link == null && DocumentTracker.Documents.IsEmpty) {
                characterCountValidity.Add(new MessageValidity(MessageValidityType.NoContent, null));
            }

            // Requesting a response needs a recorded date of birth. When responses are off, a
            // missing date is not checked.
            if (ShouldAllowPatientResponse && !patientDemographics.DateOfBirth.HasValue) {
                characterCountValidity.Add(
                    new MessageValidity(
                        MessageValidityType.PatientMissingDateOfBirth,
                        "This patient does not have a recorded date of birth, which is required to request a response. Please set the date of birth in the patient's record to send this message."));
            }

            // This check looks at the body alone, not the rendered message.
            if (!MessageRenderer.IsTemplateComplete(MessageBody)) {
                characterCountValidity.Add(
                    new MessageValidity(MessageValidityType.IncompleteTemplate, "Please complete message text"));
            }

            if (DocumentTracker.IsLoading()) {
                characterCountValidity.Add(new MessageValidity(MessageValidityType.DocumentUploadInProgress, null));
            }

            return characterCountValidity;
        }

        /// <summary>
        /// Sections go in the order body, links, sign-off, organisation name, and trailing
        /// whitespace is trimmed from the result. useExampleUrl is passed through to the portal
        /// link text.
        /// </summary>
        public string GenerateMessage(OrganisationIdentity organisation, bool useExampleUrl) {
            string generatedLink = GenerateMessageLinks(useExampleUrl);

            string messageTail = GenerateMessageTail(organisation);
            var outputMessage = MessageRenderer.RenderSections(MessageBody, generatedLink, MessageSignoff, messageTail);
            return outputMessage.TrimEnd();
        }

        /// <summary>
        /// At most one of the three portal lines is built, chosen by whether responses are allowed
        /// and whether documents are attached. Both gives the combined line, responses alone gives
        /// the response line, documents alone gives the sign-off with the document count, and
        /// neither gives none. The advice link line gets null name and URL when there is no link.
        /// </summary>
        public string GenerateMessageLinks(bool useExampleUrl) {
            var generatedAdviceLink = PatientMessageBuilder.BuildPatientAdviceLine(Link?.Name, Link?.Url);
            var portalLink = LinkLineGenerator.GeneratePatientPortalLinkText(useExampleUrl);

            var patientResponseAndDocumentSingleLinkLine = ShouldAllowPatientResponse && DocumentTracker.Documents.Length > 0
                ? PatientMessageBuilder.BuildPatientResponseAndDocumentSingleLinkLine(portalLink)
                : null;

            var patientResponseTextLinkLine = ShouldAllowPatientResponse && DocumentTracker.Documents.Length == 0
                ? PatientMessageBuilder.BuildPatientResponseTextLinkLine(portalLink)
                : null;

            var documentSignOffLinkLine = DocumentTracker.Documents.Length > 0 && !ShouldAllowPatientResponse
                ? PatientMessageBuilder.BuildDocumentLinksSignOffForPortal(
                    portalLink,
                    DocumentTracker.Documents.Length)
                : null;

            return PatientMessageBuilder.GenerateLinkSectionWithNewlineSpacing(generatedAdviceLink,
                patientResponseAndDocumentSingleLinkLine,
                patientResponseTextLinkLine,
                documentSignOffLinkLine);
        }

        /// <summary>
        /// A null organisation gives an empty tail rather than throwing.
        /// </summary>
        public string GenerateMessageTail(OrganisationIdentity organisation) {
            if (organisation == null) {
                return "";
            }

            return organisation.Name.TrimSafe();
        }

        /// <summary>
        /// Compares the body, sign-off, link and response flag. Template, assignee, documents and
        /// edit state are not compared, and a null other gives false.
        /// </summary>
        public bool AreSameContent(PatientAdviceMessage other) {
            return other != null &&
                   MessageBody == other.MessageBody &&
                   MessageSignoff == other.MessageSignoff &&
                   _LinksAreSame(Link, other.Link) &&
                   ShouldAllowPatientResponse == other.ShouldAllowPatientResponse;
        }

        /// <summary>
        /// When either side is null, the result comes from == on the two references. Name and URL
        /// are compared only when both links are present.
        /// </summary>
        private bool _LinksAreSame(PatientAdviceLink link1, PatientAdviceLink link2) {
            if (link1 == null || link2 == null) {
                return link1 == link2;
            }

            return link1.Name == link2.Name && link1.Url == link2.Url;
        }

        public PatientAdviceMessage WithAdviceLink(PatientAdviceLink link) =>
            new PatientAdviceMessage(
                MessageBody,
                MessageSignoff,
                link,
                LastMessageTemplate,
                ShouldAllowPatientResponse,
                Assignee,
                DocumentTracker,
                MessageEditState.ModifiedByUser);

        public PatientAdviceMessage WithMessageBody(string messageBody) =>
            new PatientAdviceMessage(
                messageBody,
                MessageSignoff,
                Link,
                LastMessageTemplate,
                ShouldAllowPatientResponse,
                Assignee,
                DocumentTracker,
                MessageEditState.ModifiedByUser);

        public PatientAdviceMessage WithMessageSignoff(string messageSignoff) =>
            new PatientAdviceMessage(
                MessageBody,
                messageSignoff,
                Link,
                LastMessageTemplate,
                ShouldAllowPatientResponse,
                Assignee,
                DocumentTracker,
                MessageEditState.ModifiedByUser);

        /// <summary>
        /// The only With method that does not force ModifiedByUser: it sets the edit state to
        /// whatever is passed, including unmodified.
        /// </summary>
        public PatientAdviceMessage WithMessageEditState(MessageEditState messageEditState) =>
            new PatientAdviceMessage(
                MessageBody,
                MessageSignoff,
                Link,
                LastMessageTemplate,
                ShouldAllowPatientResponse,
                Assignee,
                DocumentTracker,
                messageEditState);

        public PatientAdviceMessage WithShouldAllowPatientResponse(bool shouldAllowPatientResponse) =>
            new PatientAdviceMessage(
                MessageBody,
                MessageSignoff,
                Link,
                LastMessageTemplate,
                shouldAllowPatientResponse,
                Assignee,
                DocumentTracker,
                MessageEditState.ModifiedByUser);

        /// <summary>
        /// Replacing the document tracker counts as a user edit. It also changes which portal link
        /// line GenerateMessageLinks builds, since that choice depends on the document count.
        /// </summary>
        public PatientAdviceMessage WithNewDoc(DocumentTracker documentTracker) =>
            new PatientAdviceMessage(
                MessageBody,
                MessageSignoff,
                Link,
                LastMessageTemplate,
                ShouldAllowPatientResponse,
                Assignee,
                documentTracker,
                MessageEditState.ModifiedByUser);
    }

    /// <summary>
    /// A plain holder of a user id and a user group id.
    /// </summary>
    public class Assignee {
        public Assignee(string userId, string userGroupId) {
            UserId = userId;
            UserGroupId = userGroupId;
        }

        public string UserId { get; }
        public string UserGroupId { get; }
    }

    public class Document
    {
        public Document(string serverId, string url, Attachment attachment) {
            ServerId = serverId;
            Url = url;
            Attachment = attachment;
        }

        public string ServerId { get; }
        public string Url { get; }

        public Attachment Attachment { get; }
        /// <summary>
        /// FileName reads through Attachment, so a Document built with a null attachment throws
        /// when its file name is read.
        /// </summary>
        public string FileName => Attachment.FileName;
    }
}
