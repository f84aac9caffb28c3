/*
 * Contract for a view model that lists files fetched from a provider so they can be attached. It
 * exposes attach, cancel and help buttons, plus loading, message and fetch-result flags for the
 * view.
 */
using System.Collections.Immutable;

namespace valviRel.UI.Shared.Attachments
{
    public interface IAttachFilesFromProviderViewModel
    {
        string Heading { get; }
        ButtonViewModel AttachButton { get; }
        ButtonViewModel CancelButton { get; }
        ButtonViewModel GetHelpButton { get; }
        ImmutableArray<AttachmentFromProviderViewModel> Files { get; }
        bool DidFetchAnyFiles { get; }
        bool IsLoading { get; }
        string Message { get; }
        bool DisplayGetHelpButton { get; }
        bool IsAttachButtonEnabled { get; }
    }
}
