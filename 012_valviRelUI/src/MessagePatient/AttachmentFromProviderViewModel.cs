using System;
using valviRel.Shared.Attachments;

namespace valviRel.UI.Shared.Attachments
{
    /// <summary>
    /// One file listed from the clinical system in the attach-from-provider dialog; the user ticks
    /// the files to attach, and each change of the tick calls back.
    /// </summary>
    public class AttachmentFromProviderViewModel : ViewModelBase
    {
        private readonly Action _onCheckedChanged;
        private bool _providerAttachmentIsChecked;

        public AttachmentFromProviderViewModel(ProviderAttachmentMetadata metadata, bool isChecked, Action onCheckedChanged)
        {
            ProviderAttachmentMetadata = metadata;
            _providerAttachmentIsChecked = isChecked;
            _onCheckedChanged = onCheckedChanged;
        }

        public ProviderAttachmentMetadata ProviderAttachmentMetadata { get; }
        public string ProviderAttachmentDocumentId => ProviderAttachmentMetadata.DocumentId;
        public string ProviderAttachmentFileName => ProviderAttachmentMetadata.FileName;
        public string ProviderAttachmentDescriptiveText => ProviderAttachmentMetadata.DescriptiveText;
        public DateTime? ProviderAttachmentAddedAt => ProviderAttachmentMetadata.AddedAt;

        /// <summary>
        /// The descriptive text names the file for the user; a file without one shows its file name.
        /// </summary>
        public string ProviderAttachmentDisplayName =>
            string.IsNullOrWhiteSpace(ProviderAttachmentDescriptiveText) ? ProviderAttachmentFileName : ProviderAttachmentDescriptiveText;

        public bool ProviderAttachmentIsChecked
        {
            get => _providerAttachmentIsChecked;
            set => SetPropertyWithAction(ref _providerAttachmentIsChecked, value, _ => _onCheckedChanged?.Invoke());
        }
    }
}
