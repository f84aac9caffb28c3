/*
 * Read-only thread entry for one assignment event. It records who was assigned, who made the
 * assignment, when, and with what notes, and builds a display string for the time up front.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ValueConverters;
using System;

namespace valviRel.UI.ExternalEmail
{
    public class AssignedEventViewModel : ViewModelBase, IThreadItem, IAssignedEventViewModel
    {
        public AssignedEventViewModel(string eventId, DateTimeOffset raisedAt,
            AssigneeBase assignee, PatientThreadUser assignedBy, string notes)
        {
            // Prefixing with the item kind makes UniqueId differ from EventId; for example, event
            // "42" becomes "AssignedEvent:42".
            UniqueId = "AssignedEvent:" + eventId;
            EventId = eventId;
            HappenedAt = raisedAt;
            // Computed once from raisedAt so the view binds to a ready string that never changes
            // afterwards.
            HappenedAtDisplay = DateTimeHelpers.ToDisplayDateAndTime(raisedAt);
            Assignee = assignee;
            AssignedBy = assignedBy;
            Notes = notes;
        }

        public string UniqueId { get; }

        public string EventId { get; }

        public DateTimeOffset HappenedAt { get; }
        public string HappenedAtDisplay { get; }

        public AssigneeBase Assignee { get; }
        public PatientThreadUser AssignedBy { get; }

        public string Notes { get; }

        /// <summary>
        /// An assignment to the to-assign group stands for removing the assignee, not for a real
        /// group.
        /// </summary>
        public bool IsUnassignment => Assignee is UserGroupAssignee ag &&
                                      ag.UserGroup.GroupType ==
                                      PatientThreadUserGroup.UserGroupType.ToAssign;
    }
    
}
