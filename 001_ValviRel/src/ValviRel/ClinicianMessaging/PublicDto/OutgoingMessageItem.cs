/*
 * Represents an outgoing message in a conversation as a record whose item type is fixed to
 * OutgoingMessage. It mirrors the incoming message item but has no DateReadByGp.
 */
using System;
using System.Collections.Immutable;

namespace Valvirel.ClinicianMessaging.PublicDto;

public sealed record OutgoingMessageItem : ConversationItem
{
    public string Text { get; init; }

    public string TrimmedContent { get; init; }

    public ImmutableArray<Attachment> Attachments { get; set; }

    public ImmutableArray<ReadState> ReadBy { get; set; }

    public OutgoingMessageItem(
        string Id,
        Member CreatedBy,
        string Text,
        string TrimmedContent,
        DateTimeOffset DateSent)
        : base(
            ItemType.OutgoingMessage,
            Id,
            CreatedBy,
            DateSent)
    {
        this.Text = Text;
        this.TrimmedContent = TrimmedContent;

        // Both collections start empty because a default ImmutableArray throws when enumerated.
        Attachments = ImmutableArray<Attachment>.Empty;
        ReadBy = ImmutableArray<ReadState>.Empty;
    }

    /// <summary>
    /// with-expressions use this copy constructor, so any property added to the record must also be
    /// copied here.
    /// </summary>
    private OutgoingMessageItem(OutgoingMessageItem original)
        : base(original)
    {
        Text = original.Text;
        TrimmedContent = original.TrimmedContent;

        Attachments = original.Attachments;
        ReadBy = original.ReadBy;
    }

    /// <summary>
    /// Returns the five constructor values; Attachments and ReadBy are left out.
    /// </summary>
    public void Deconstruct(
        out string Id,
        out Member CreatedBy,
        out string Text,
        out string TrimmedContent,
        out DateTimeOffset DateSent)
    {
        Id = this.Id;
        CreatedBy = this.CreatedBy;
        Text = this.Text;
        TrimmedContent = this.TrimmedContent;
        DateSent = this.DateSent;
    }
}
