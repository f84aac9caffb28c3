/*
 * Declares an assignment outcome enum and the text and icon shown to confirm an assignment.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.Shared;
using valviRel.UI.Shared;
using Tandem.Audio;
using System.Windows.Media;

namespace valviRel.UI.PatientThread
{
    /// <summary>
    /// The values are 0, 1 and 2 in declaration order, so an unset AssignWithNoteState reads as
    /// Success.
    /// </summary>
    public enum AssignWithNoteState
    {
        Success,
        AssignedButAddNoteFailed,
        Failure,
    }

    public interface IAssignmentConfirmationViewModel
    {
        string AssignedToText { get; }
        string AssignmentInfo { get; }
        string NoteContents { get; }

        ImageSource AssignIcon { get; }
    }
}
