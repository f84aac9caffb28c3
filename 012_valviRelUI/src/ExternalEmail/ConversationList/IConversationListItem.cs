/*
 * Minimal shape of a conversation list entry: a string identifier and a last-updated time that
 * keeps its UTC offset.
 */
using System;

namespace valviRel.UI.ExternalEmail.ConversationList;

public interface IConversationListItem
{
    string Id { get; }
    DateTimeOffset LastUpdated { get; }
}
