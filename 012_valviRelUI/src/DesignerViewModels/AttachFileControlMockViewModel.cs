/*
 * Implements IAttachFileControlViewModelForDesigner with no attachment logic: every Task method
 * returns an already-completed task, every setter and add or remove method is empty, and the error
 * flags and counts report none. The only filled-in data are a one-item AttachmentListItems, built
 * once by _CreateMockAttachmentList when the instance is created, a nested buttons view model, and
 * a self-book command over an empty action. SuccessfulAttachments is empty and HasAttachments is
 * false while AttachmentListItems holds one entry, because each of these members is set on its
 * own.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Attachments;
using valviRel.Shared.SelfBooking;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using Valvirel.Library.Extensions;
using Attachment = valviRel.Shared.Attachments.Attachment;

namespace valviRel.UI.DesignerViewModels
{
    public class AttachFileControlMockViewModel : IAttachFileControlViewModelForDesigner
    {
        /// <summary>
        /// Both commands are left null because no initializer assigns them.
        /// </summary>
        public AsyncRelayCommand AttachFromDesktopCommand { get; }
        public AsyncRelayCommand AttachFromProviderCommand { get; }
        public ImmutableArray<IAttachmentViewModel> SuccessfulAttachments => ImmutableArray<IAttachmentViewModel>.Empty;
        public bool DisplayButtons => true;
        public bool HasAttachmentErrors => false;
        public bool HasAttachments => false;
        public bool HasUsedPatientRecordPreview { get; }
        public int AttachmentErrorCount => 0;

        public void DisplayPreAttachPatientRecordModal()
        {
        }

        /// <summary>
        /// Returns Task.CompletedTask, so a caller that awaits it continues at once, and the
        /// provider attachments passed in are ignored.
        /// </summary>
        public Task DownloadFromProvider(ImmutableArray<AttachmentFromProviderViewModel> providerAttachments)
        {
            return Task.CompletedTask;
        }

        public Task AttachFromDesktop()
        {
            return Task.CompletedTask;
        }
        public Task AttachFromProvider()
        {
            return Task.CompletedTask;
        }

        public ImmutableArray<string> AttachmentFileTypes { get; }
        public bool AttachmentsContainsPatientRecord { get; }
        public bool ShowSelfBookButton => true;
        /// <summary>
        /// Set once per instance from _CreateMockAttachmentList, unlike the expression-bodied
        /// members, which are rebuilt on each read.
        /// </summary>
        public ImmutableArray<AttachmentViewModel> AttachmentListItems { get; } = _CreateMockAttachmentList();
        public IAttachFileControlButtonsViewModel Buttons { get; } = new AttachFileControlButtonsMockViewModel();
        /// <summary>
        /// A RelayCommand over the library's empty action, so executing it does nothing.
        /// </summary>
        public ICommand AddSelfBookLink { get; } = new RelayCommand(Actions.Empty);

        public void SetIsRemoveEnabled(bool isRemoveEnabled)
        {
        }

        public void SetIsPreviewEnabled(bool isPreviewEnabled)
        {
        }

        public void SetIsAddEnabled(bool isAddEnabled)
        {
        }

        public void SetButtonLimitLabel(IRichLabelViewModel label)
        {
        }

        public void SetButtonRemainingText(string text)
        {
        }

        public void SetIsLimitApplied(bool isLimitApplied)
        {
        }

        /// <summary>
        /// Completes immediately for any context, including the default null.
        /// </summary>
        public Task DisplayAttachmentsModal(string context = null)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds one AttachmentViewModel with a null remove callback, removal enabled and the
        /// Document link type.
        /// </summary>
        private static ImmutableArray<AttachmentViewModel> _CreateMockAttachmentList()
        {
            // One document entry. Its time added is an empty string, not null.
            return ImmutableArray.Create(new AttachmentViewModel(
                id: "id",
                attachmentName: "test.docx",
                fnRemoveLink: null,
                isRemoveEnabled: true,
                timeAddedDisplay: string.Empty,
                context: "Message patient",
                linkType: LinkType.Document));
        }

        public void AddAttachment(AttachmentViewModel attachment)
        {
        }

        public void RemoveAttachment(string attachmentId)
        {
        }

        /// <summary>
        /// Null and any number are both accepted and ignored.
        /// </summary>
        public void SetRemainingLimit(int? remaining)
        {
        }

        public void HandlePatientResponseAttachment(bool addAttachment)
        {
        }

        public void CreateNhsChoicesAttachment(Action<PatientInformationLink> fnSelectNhsChoicesLink, PatientInformationLink selectedLink)
        {
        }

        public void AddAndDisplayLoadedAttachment(Attachment attachment)
        {
        }
    }
}
