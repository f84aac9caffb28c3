/*
 * Identifies a conversation item by its type together with its id, compared by value.
 */
using System;

namespace Valvirel.ClinicianMessaging.PublicDto;

public record ConversationItemId(ItemType Type, string Id);
