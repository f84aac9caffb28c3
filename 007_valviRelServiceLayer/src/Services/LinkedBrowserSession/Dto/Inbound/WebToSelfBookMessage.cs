using System;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Enums;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

/// <summary>
/// Envelope for booking messages: Type picks which payload property is filled.
/// </summary>
public class WebToSelfBookMessage
{
    // Every request
    public WebToSelfBookMessageType Type { get; set; }

    public Guid? RequestId { get; set; }

    // Some Requests are scoped to the session and will tell us which session
    public int? WorkspaceId { get; set; }

    // Mutate Messages
    public MutateSelfBookConfiguration MutateSelfBookConfiguration { get; set; }
    public MutateSelfBookConfigurationComplete MutateSelfBookConfigurationComplete { get; set; }
    public MutateSupportLinkClick MutateSupportLinkClick { get; set; }
}
