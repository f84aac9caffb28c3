/*
 * Implements IAssignmentConfirmationViewModel with fixed text for the assigned-to line, the info
 * line and the note. The assign icon is built again on each read from SvgIconsHelper in a dark
 * grey brush.
 */
using System.Windows.Media;
using SvgIconsHelper = valviRel.UI.SvgIconsHelper;
using BrushesHelper = valviRel.UI.BrushesHelper;
using valviRel.UI.PatientThread;

namespace valviRel.UI.DesignerViewModels
{
    public class AssignmentConfirmationMockViewModel : IAssignmentConfirmationViewModel
    {
        public string AssignedToText { get; } = "Assigned to Alex";

        public ImageSource AssignIcon =>
            SvgIconsHelper.GetIcon("Fill.Assign", BrushesHelper.GreyScale.Night);

        public string AssignmentInfo { get; } = "This conversation has now moved to Alex's Inbox";
        public string NoteContents { get; } = "Hey Alex, can you pick this up please?";
    }
}
