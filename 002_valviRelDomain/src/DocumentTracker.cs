/*
 * Holds the documents attached to a message together with a loading flag, as an immutable value:
 * every transition returns a new tracker and leaves the old one unchanged. A caller marks it
 * loading before a fetch, then passes the fetched documents to WithLoadedDocuments, which appends
 * them and returns to idle. Removing a document and BackToIdle also end in the idle state.
 */
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Shared.Attachments;

namespace valviRel.Domain
{
    public class DocumentTracker
    {
        /// <summary>
        /// Shared starting value: idle, with no documents.
        /// </summary>
        public static DocumentTracker Empty { get; } = new DocumentTracker(LoadState.Idle,
            ImmutableArray<Document>.Empty);

        public enum LoadState
        {
            Idle,
            Loading
        }

        private DocumentTracker(LoadState state, ImmutableArray<Document> documents)
        {
            State = state;
            Documents = documents;
        }

        public LoadState State { get; }
        public ImmutableArray<Document> Documents { get; }

        public ImmutableArray<int> TemplateAttachmentIds => Documents.Select(d => d.Attachment.TemplateAttachmentId)
            .FilterNotNullImmutableArray();
        /// <summary>
        /// Server ids of only those documents whose attachment type counts as uploaded by the user;
        /// documents with other attachment types are left out.
        /// </summary>
        public ImmutableArray<string> UploadedDocumentServerIds => Documents
            .Where(d => Attachment.TypeIsUploadedByUser(d.Attachment.Type))
            .ToImmutableArray(d => d.ServerId);

        public DocumentTracker AsLoading() => new DocumentTracker(LoadState.Loading, Documents);

        /// <summary>
        /// Appends without checking for duplicates, so loading the same document twice keeps both
        /// copies.
        /// </summary>
        public DocumentTracker WithLoadedDocuments(ImmutableArray<Document> additionalDocuments) =>
            new DocumentTracker(LoadState.Idle, Documents.AddRange(additionalDocuments));

        /// <summary>
        /// Drops every document whose attachment id matches, and also clears a loading state.
        /// </summary>
        public DocumentTracker WithRemovedDocumentFromAttachment(Attachment attachment) =>
            new DocumentTracker(LoadState.Idle, Documents.FilterToImmutableArray(x => x.Attachment.Id != attachment.Id));

        public DocumentTracker BackToIdle() => new DocumentTracker(LoadState.Idle, Documents);

        public bool ContainsDocument(string documentId) => Documents.Any(x => x.ServerId == documentId);
        public bool ContainsDocument(Attachment attachment) => Documents.Any(x => x.Attachment.Id == attachment.Id);

        public bool IsLoading() => State == LoadState.Loading;
    }
}
