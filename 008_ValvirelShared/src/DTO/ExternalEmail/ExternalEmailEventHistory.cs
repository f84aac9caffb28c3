/*
 * Defines an abstract event with its id, raising user, time, notes and notifications, plus an
 * assigned-event subtype that adds the assignee.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.Serialization.System.Text.Json;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valviRel.Shared.DTO.ExternalEmail;

public class AssignedEvent : Event
{
    public Assignee Assignee { get; set; }
}

public abstract class Event
{
    public string Id { get; set; }

    public PatientThreadUser RaisedByUser { get; set; }

    public DateTimeOffset RaisedAt { get; set; }

    public string Notes { get; set; }

    /// <summary>
    /// Starts as Empty rather than the default array, so an event whose notifications are never set
    /// can still be enumerated.
    /// </summary>
    public ImmutableArray<EventNotification> EventNotifications { get; set; } = ImmutableArray<EventNotification>.Empty;
}
