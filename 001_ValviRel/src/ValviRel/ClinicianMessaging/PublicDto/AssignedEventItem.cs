/*
 * Represents an assignment event in a conversation as a record whose item type is fixed to
 * AssignedEvent. It stores text and an assignee, starts ReadBy empty, and supports
 * with-expressions and deconstruction.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.DTO.ExternalEmail;

namespace Valvirel.ClinicianMessaging.PublicDto;

public sealed record AssignedEventItem : ConversationItem
{
    public string Text { get; init; }

    public Assignee Assignee { get; init; }

    public ImmutableArray<ReadState> ReadBy { get; set; }

    public AssignedEventItem(
        string Id,
        Member CreatedBy,
        string Text,
        DateTimeOffset DateSent,
        Assignee Assignee)
        : base(
            ItemType.AssignedEvent,
            Id,
            CreatedBy,
            DateSent)
    {
        this.Text = Text;
        this.Assignee = Assignee;

        // ReadBy starts empty rather than default because a default ImmutableArray throws when
        // enumerated.
        ReadBy = ImmutableArray<ReadState>.Empty;
    }

    /// <summary>
    /// with-expressions use this copy constructor. Because it is declared explicitly, any property
    /// added to the record must also be copied here, or copies lose it.
    /// </summary>
    private AssignedEventItem(AssignedEventItem original)
        : base(original)
    {
        Text = original.Text;
        Assignee = original.Assignee;

        ReadBy = original.ReadBy;
    }

    public void Deconstruct(
        out string Id,
        out Member CreatedBy,
        out string Text,
        out DateTimeOffset DateSent,
        out Assignee Assignee)
    {
        Id = this.Id;
        CreatedBy = this.CreatedBy;
        Text = this.Text;
        DateSent = this.DateSent;
        Assignee = this.Assignee;
    }
}
