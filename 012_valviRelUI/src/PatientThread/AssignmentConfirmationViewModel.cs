using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.PatientThread
{
    public class AssignmentConfirmationViewModel : IAssignmentConfirmationViewModel
    {
        /// <summary>
        /// Constructor for view model base for assignment note
        /// Formatting: text lives as it is displayed (i.e. Assigned to Patient Name, not Assigned to Patient)
        /// Therefore these values are "already bolded" and live as such from the constructor
        /// </summary>
        public AssignmentConfirmationViewModel(TicketAssignee assignee, string note)
        {
            // The assignee is either a user or a user group, and both give a name.
            var assigneeName = assignee.Map(
                u => u.Name,
                ug => ug.Name
                );
            
            // A user becomes "Sam's" and a group becomes "the Nurses", so both read correctly
            // before "Inbox".
            var assigneeNameWithPossessive = assignee.Map(
                u => u.Name + "'s",
                ug => "the " + ug.Name
            );
            
            AssignedToText = $"Assigned to {assigneeName}";
            
            // The wording ends with a colon only when a note follows it.
            AssignmentInfo = note == null
                ? $"This conversation has now moved to {assigneeNameWithPossessive} Inbox"
                : $"This conversation has now moved to {assigneeNameWithPossessive} Inbox with the following note:";
            
            NoteContents = note;
        }

        public string AssignedToText { get; }
        public string AssignmentInfo { get; }
        public string NoteContents { get; }
        public System.Windows.Media.ImageSource AssignIcon => SvgIconsHelper.GetIcon("Fill.Assign", BrushesHelper.GreyScale.Night);
    }
}
