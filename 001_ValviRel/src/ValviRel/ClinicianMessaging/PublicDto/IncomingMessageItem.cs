/*
 * Represents an incoming message in a conversation as a record whose item type is fixed to
 * IncomingMessage. The public constructor takes text, trimmed content and an optional
 * DateReadByGp, and starts Attachments and ReadBy empty. A private copy constructor serves
 * with-expressions.
 */
using System;
using System.Collections.Immutable;

namespace Valvirel.ClinicianMessaging.PublicDto;

public sealed record IncomingMessageItem : ConversationItem
{
    public string Text { get; init; }

    public string TrimmedContent { get; init; }

    public DateTimeOffset? DateReadByGp { get; init; }

    public ImmutableArray<Attachment> Attachments { get; set; }

    public ImmutableArray<ReadState> ReadBy { get; set; }

    public IncomingMessageItem(
        string Id,
        Member CreatedBy,
        string Text,
        string TrimmedContent,
        DateTimeOffset DateSent,
        DateTimeOffset? DateReadByGp)
        : base(
            ItemType.IncomingMessage,
            Id,
            CreatedBy,
            DateSent)
    {
        this.Text = Text;
        this.TrimmedContent = TrimmedContent;

        this.DateReadByGp = DateReadByGp;

        // Both collections start empty because a default ImmutableArray throws when enumerated.
        // Callers can replace them through their setters afterwards.
        Attachments = ImmutableArray<Attachment>.Empty;
        ReadBy = ImmutableArray<ReadState>.Empty;
    }

    /// <summary>
    /// with-expressions use this copy constructor. Because it is declared explicitly, it must
    /// assign every property, or copies would lose that value.
    /// </summary>
    private IncomingMessageItem(IncomingMessageItem original)
        : base(original)
    {
        Text = original.Text;
        TrimmedContent = original.TrimmedContent;

        DateReadByGp = original.DateReadByGp;

        Attachments = original.Attachments;
        ReadBy = original.ReadBy;
    }

    /// <summary>
    /// Yields the six constructor values but leaves out Attachments and ReadBy.
    /// </summary>
    public void Deconstruct(
        out string Id,
        out Member CreatedBy,
        out string Text,
        out string TrimmedContent,
        out DateTimeOffset DateSent,
        out DateTimeOffset? DateReadByGp)
    {
        Id = this.Id;
        CreatedBy = this.CreatedBy;
        Text = this.Text;
        TrimmedContent = this.TrimmedContent;
        DateSent = this.DateSent;
        DateReadByGp = this.DateReadByGp;
    }
}
