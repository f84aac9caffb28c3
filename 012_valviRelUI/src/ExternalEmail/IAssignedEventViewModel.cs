/*
 * Read-only contract for an assignment event shown in a patient thread. It records who was
 * assigned, who assigned them, when it happened, a display form of that time, free-text notes, and
 * whether the event was an unassignment.
 */
using System;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.ExternalEmail;

public interface IAssignedEventViewModel
{
    // IThreadItem members
    string UniqueId { get; }

    string EventId { get; }

    DateTimeOffset HappenedAt { get; }

    string HappenedAtDisplay { get; }

    AssigneeBase Assignee { get; }

    PatientThreadUser AssignedBy { get; }

    string Notes { get; }

    bool IsUnassignment { get; }
}
