namespace valviRel.Portal.PublicDto;

/// <summary>
/// Request model for sending a support chat message
/// </summary>
public class SupportChatRequest
{
    /// <summary>
    /// Support request subject
    /// </summary>
    public required string Subject { get; set; }

    /// <summary>
    /// Support request message
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// Optional: Contact email address if the requester is not logged in, e.g on NHS App web
    /// </summary>
    public string? ContactEmail { get; set; }

    /// <summary>
    /// Optional: Requester's contact number
    /// </summary>
    public string? ContactPhone { get; set; }

    /// <summary>
    /// Optional: Requester's full name if the requester is not logged in, e.g on NHS App web
    /// </summary>
    public string? ContactName { get; set; }

    /// <summary>
    /// Optional: Requester's workspace name
    /// </summary>
    public string? WorkspaceName { get; set; }

    /// <summary>
    /// Optional: Requester's client type, e.g desktop, app, nhs_app_web
    /// </summary>
    public string? ClientType { get; set; }

    /// <summary>
    /// Optional: Requester's app version
    /// </summary>
    public string? ClientVersion { get; set; }

    /// <summary>
    /// Optional: Requester's client build number
    /// </summary>
    public string? ClientBuildNumber { get; set; }

    /// <summary>
    /// Optional: Requester's device model i.e iPhone 17 pro max
    /// </summary>
    public string? DeviceModel { get; set; }

    /// <summary>
    /// Optional: Requester's platform, i.e iOS or Android
    /// </summary>
    public string? Platform { get; set; }

    /// <summary>
    /// Optional: Requester's platform version, i.e iOS 26, Android 16
    /// </summary>
    public string? PlatformVersion { get; set; }

    /// <summary>
    /// Optional: User role to identify if GP user is an administrator
    /// </summary>
    public string? UserRole { get; set; }

    /// <summary>
    /// Optional: Workspace ID
    /// </summary>
    public int? WorkspaceId { get; set; }
}

/// <summary>
/// Response model for support chat message
/// </summary>
public class SupportChatResponse
{
    /// <summary>
    /// Whether the request was successful
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Response message from the API
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// Error code if unsuccessful
    /// </summary>
    public string? ErrorCode { get; set; }
}
