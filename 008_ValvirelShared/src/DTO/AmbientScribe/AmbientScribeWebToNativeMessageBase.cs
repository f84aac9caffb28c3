/*
 * Mutable base for messages sent from the web side to the native side, carrying an optional
 * message type plus request, user and workspace identifiers.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace valviRel.Shared.DTO.AmbientScribe;

public class AmbientScribeWebToNativeMessageBase
{
    public AmbientScribeWebToNativeMessageBase() { }

    public AmbientScribeMessageType? Type { get; set; }

    public string RequestId { get; set; }
    public string UserId   { get; set; }
    public string WorkspaceId { get; set; }
}
