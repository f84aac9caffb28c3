/*
 * Bundles what goes with a patient message: a fixed list of documents, a patient information link
 * and a flag for whether the patient may reply. Instances never change after construction and come
 * only from Create or the shared Empty value.
 */
using System.Collections.Immutable;
using valviRel.Shared.Attachments;
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Services
{
    public class MessageAttachments
    {
        /// <summary>
        /// Shared value for a message with nothing attached: no documents, no link and replies
        /// turned off.
        /// </summary>
        public static readonly MessageAttachments Empty = new(
            ImmutableArray<Attachment>.Empty,
            link: null!,
            isReplyEnabled: false
        );

        public static MessageAttachments Create(
            ImmutableArray<Attachment> documents,
            PatientInformationLink link,
            bool isReplyEnabled
        )
        {
            return new MessageAttachments(documents, link, isReplyEnabled);
        }

        MessageAttachments(
            ImmutableArray<Attachment> documents,
            PatientInformationLink link,
            bool isReplyEnabled
        )
        {
            Documents = documents;
            InformationLink = link;
            ShouldAllowPatientResponse = isReplyEnabled;
        }

        public ImmutableArray<Attachment> Documents { get; }
        public PatientInformationLink InformationLink { get; }
        public bool ShouldAllowPatientResponse { get; }
    }
}
