/*
 * Binding contract for an opened email topic. It exposes the emails, a combined list of thread
 * items, a reply button, and async commands to save to record, archive, unarchive and assign. The
 * settable in-progress flags, the dropdown toggle and the assignment notes are the state those
 * commands and the view share.
 */
using System.Collections.Immutable;
using valviRel.UI.Shared;

namespace valviRel.UI.ExternalEmail;

public interface IExternalEmailTopicViewModel
{
    ImmutableArray<EmailViewModel> Emails { get; }

    /// <summary>
    /// Each entry only needs the IThreadItem id and HappenedAt time, so entries of different kinds
    /// can sit together in one timeline.
    /// </summary>
    ImmutableArray<IThreadItem> ThreadItems { get; }

    ButtonViewModel Reply { get; }

    AsyncRelayCommand SaveToRecordCommand { get; }

    AsyncRelayCommand ArchiveCommand { get; }

    AsyncRelayCommand UnarchiveCommand { get; }

    AsyncRelayCommand AssignCommand { get; }

    RelayCommand ToggleAssignDropdownCommand { get; }

    bool HasUnsavedMessages { get; }

    bool HasUnsavedAttachments { get; }

    bool IsSaving { get; }

    bool SaveAttachmentsToRecord { get; }

    bool ArchiveInProgress { get; set; }

    bool UnarchiveInProgress { get; set; }

    bool AssignInProgress { get; set; }

    bool ShowAssignDropdown { get; set; }

    string AssignmentNotes { get; set; }
}
