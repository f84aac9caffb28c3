/*
 * Declares the attachments area of a compose view: the successful attachments, error count and
 * flags, the IAttachFileControlButtonsViewModel buttons, and operations to add, remove, preview
 * and download attachments. Every property is read-only, so enable flags, the limit label, the
 * remaining count and the remaining text come in through the Set methods.
 */
using PropertyChanged;
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Input;
using valviRel.UI.FlexButtons;
using valviRel.UI.Shared;
using System.Reactive.Linq;
using Serilog;
using valviRel.Shared;
using valviRel.UI.PatientThread;
using valviRel.Desktop.Shared.Async;
using valviRel.Desktop.Shared.Services;
using valviRel.Library.Extensions;
using valviRel.Library.Json;
using valviRel.Desktop.Shared.Remote;
using System.Threading.Tasks;
using System.Reactive.Concurrency;
using Microsoft.Toolkit.Uwp.Notifications;
using valviRel.Desktop.Shared.ClickableNotification;
using Valvirel.Desktop.Shared.Services.Remote;
using valviRel.ServiceLayer.Entities;
using System;
using System.Security.Cryptography;
using valviRel.Shared.Attachments;


namespace valviRel.UI.Shared.Attachments
{
    public interface IAttachFileControlViewModel
    {
        ImmutableArray<IAttachmentViewModel> SuccessfulAttachments { get; }
        bool DisplayButtons { get; }
        bool HasAttachmentErrors { get; }
        bool HasAttachments { get; }
        bool HasUsedPatientRecordPreview { get; }
        int AttachmentErrorCount { get; }
        IAttachFileControlButtonsViewModel Buttons { get; }
        bool AttachmentsContainsPatientRecord { get; }
        bool ShowSelfBookButton { get; }
        ICommand AddSelfBookLink { get; }

        void SetIsRemoveEnabled(bool isRemoveEnabled);
        void SetIsAddEnabled(bool isAddEnabled);
        void SetButtonLimitLabel(IRichLabelViewModel label);
        /// <summary>
        /// The limit is a nullable int, so null is distinct from a remaining count of zero.
        /// </summary>
        void SetRemainingLimit(int? remaining);
        void SetButtonRemainingText(string text);
        void SetIsPreviewEnabled(bool isPreviewEnabled);
        /// <summary>
        /// The four Task-returning methods can be awaited; DisplayPreAttachPatientRecordModal is
        /// synchronous, and context defaults to null.
        /// </summary>
        Task DisplayAttachmentsModal(string context = null);
        void DisplayPreAttachPatientRecordModal();
        Task DownloadFromProvider(ImmutableArray<AttachmentFromProviderViewModel> providerAttachments);
        Task AttachFromDesktop();
        Task AttachFromProvider();
        void AddAttachment(AttachmentViewModel attachment);
        /// <summary>
        /// RemoveAttachment goes by a string id, while AddAttachment takes a view model and
        /// AddAndDisplayLoadedAttachment a service-layer Attachment.
        /// </summary>
        void RemoveAttachment(string attachmentId);
        void HandlePatientResponseAttachment(bool addAttachment);
        void CreateNhsChoicesAttachment(Action<PatientInformationLink> fnSelectNhsChoicesLink, PatientInformationLink selectedLink);
        void AddAndDisplayLoadedAttachment(Attachment attachment);
    }    
}
