/*
 * Base record for conversation timeline entries. When one is serialized as ConversationItem,
 * System.Text.Json adds a "discriminator" property, which selects the outgoing, incoming or
 * assigned-event subtype on deserialization.
 */
using System;
using System.Text.Json.Serialization;

namespace Valvirel.ClinicianMessaging.PublicDto;

[JsonPolymorphic(TypeDiscriminatorPropertyName = "discriminator")]
[JsonDerivedType(typeof(OutgoingMessageItem), "outgoingMessage")]
[JsonDerivedType(typeof(IncomingMessageItem), "incomingMessage")]
[JsonDerivedType(typeof(AssignedEventItem), "assignedEvent")]
public abstract record ConversationItem(
    ItemType Type,
    string Id,
    Member CreatedBy,
    DateTimeOffset DateSent);
