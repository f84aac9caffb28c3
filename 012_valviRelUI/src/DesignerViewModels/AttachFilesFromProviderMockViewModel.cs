/*
 * Implements IAttachFilesFromProviderViewModel with fixed headings, three enabled buttons and a
 * one-file list. The state reports that files were fetched and that nothing is loading.
 */
using valviRel.Shared.Attachments;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;

namespace valviRel.UI.DesignerViewModels
{
  public class AttachFilesFromProviderMockViewModel : IAttachFilesFromProviderViewModel
  {
    public string Heading { get; } = "Attaching from ALTATEC Web";

    public ButtonViewModel AttachButton { get; } = new ButtonViewModel(null, "Attach", "", true, true);

    public ButtonViewModel CancelButton { get; } = new ButtonViewModel(null, "Cancel", "", true, true);

    public ButtonViewModel GetHelpButton { get; } = new ButtonViewModel(null, "Get help", "", true, true);

    /// <summary>
    /// IsLoading, Message and DisplayGetHelpButton have no initializer, so they read false, null
    /// and false.
    /// </summary>
    public bool IsLoading { get; }

    public string Message { get; }

    public bool DidFetchAnyFiles { get; } = true;

    /// <summary>
    /// Built once for each instance by the static helper below.
    /// </summary>
    public ImmutableArray<AttachmentFromProviderViewModel> Files { get; } = _CreateMockProviderAttachmentsList();

    public bool IsAttachButtonEnabled { get; } = true;

    public bool DisplayGetHelpButton { get; }

    /// <summary>
    /// Returns a one-element array. Its entry gets a new Guid string as id on each call, plus a
    /// file name, a description, the current time as its date, a false flag and Actions.Empty as
    /// its callback.
    /// </summary>
    private static ImmutableArray<AttachmentFromProviderViewModel> _CreateMockProviderAttachmentsList() => ImmutableArray.Create(new AttachmentFromProviderViewModel(new ProviderAttachmentMetadata(Guid.NewGuid().ToString(), "altatec.docx", "Betamethasone Valerate Cream 0.1% apply tds 60", new DateTime?(DateTime.Now)), false, Actions.Empty));
  }
}
