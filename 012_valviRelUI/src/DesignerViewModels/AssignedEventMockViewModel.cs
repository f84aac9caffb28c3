/*
 * Implements IAssignedEventViewModel with fixed values for one assignment event, which is never an
 * unassignment.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ExternalEmail;
using valviRel.UI.ValueConverters;
using System;

namespace valviRel.UI.DesignerViewModels
{
  public class AssignedEventMockViewModel : IAssignedEventViewModel
  {
    public string UniqueId => "0000";

    public string EventId => "0000";

    /// <summary>
    /// Reads the clock on every get, so HappenedAtDisplay shows the current time each time it is
    /// read.
    /// </summary>
    public DateTimeOffset HappenedAt => DateTimeOffset.Now;

    public string HappenedAtDisplay => DateTimeHelpers.ToDisplayDateAndTime(HappenedAt);

    /// <summary>
    /// Assignee and AssignedBy build new user objects on every read.
    /// </summary>
    public AssigneeBase Assignee => new UserAssignee(new PatientThreadUser("", "Assignee", ""));

    public PatientThreadUser AssignedBy => new PatientThreadUser("", "Assigner", "");

    public string Notes => "A note";

    public bool IsUnassignment => false;
  }
}
