/*
 * Designer-time contract that adds the list of attachment rows to the attach-file control view
 * model.
 */
using System.Collections.Immutable;

namespace valviRel.UI.Shared.Attachments
{
    internal interface IAttachFileControlViewModelForDesigner : IAttachFileControlViewModel
    {
        ImmutableArray<AttachmentViewModel> AttachmentListItems { get; }
    }
}
