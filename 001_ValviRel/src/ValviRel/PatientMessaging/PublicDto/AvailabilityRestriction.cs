/*
 * A mutable record, compared by value, whose two offsets bound bookable appointment start times.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using System;
using System.ComponentModel;

public record AvailabilityRestriction
{
    [Description("An inclusive lower bound of bookable appointment start times")]
    public DateTimeOffset From { get; set; }

    [Description("An inclusive upper bound of bookable appointment start times")]
    public DateTimeOffset To { get; set; }
}
