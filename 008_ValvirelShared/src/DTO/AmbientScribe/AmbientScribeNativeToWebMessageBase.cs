using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace valviRel.Shared.DTO.AmbientScribe;

public abstract class AmbientScribeNativeToWebMessageBase
{
    /// <summary>
    /// The properties are get-only and assigned only here, so a message cannot change after
    /// construction. Message defaults to null when omitted. The constructor is protected, so only
    /// subclasses create instances.
    /// </summary>
    protected AmbientScribeNativeToWebMessageBase(string requestId, AmbientScribeStatus status, string message = null)
    {
        RequestId = requestId;
        Status = status;
        Message = message;
    }
    
    public string RequestId { get; }
    
    public AmbientScribeStatus Status { get; }
    
    public string Message { get; }
    
    /// <summary>
    /// Base classes need Type to serialise, to be consistent we also declare this here, however when the message is
    /// serialised we should cast it to the correct type, otherwise the type will appear as 'Base' in the properties, 
    /// and we will need to setup a JsonConvert
    /// </summary>
    public abstract AmbientScribeMessageType Type { get; }
}
