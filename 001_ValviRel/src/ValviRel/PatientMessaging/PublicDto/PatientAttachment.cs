/*
 * Immutable view of one attachment in a patient thread, set entirely through the constructor:
 * document id, file name, sender, sent time, whether the current user sent it, download URL and
 * deletion details.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using System;

public class PatientAttachment
{
    public PatientAttachment(string documentUrlId, string fileName, string sentBy, DateTimeOffset sentAt, bool sentByCurrentUser, string downloadUrl, string? deletedBy, DateTimeOffset? deletedAt, bool? deletedByCurrentUser)
    {
        DocumentUrlId = documentUrlId;
        FileName = fileName;
        SentBy = sentBy;
        SentAt = sentAt;
        SentByCurrentUser = sentByCurrentUser;
        DownloadUrl = downloadUrl;
        DeletedBy = deletedBy;
        DeletedAt = deletedAt;
        DeletedByCurrentUser = deletedByCurrentUser;
    }

    public string DocumentUrlId { get; }
    public string FileName { get; }
    public string SentBy { get; }
    public DateTimeOffset SentAt { get; }
    public bool SentByCurrentUser { get; }

    /// <summary>
    ///     Prefixed url e.g. /document/agUpRXUh12U=
    /// </summary>
    public string DownloadUrl { get; }
    /// <summary>
    /// The three deletion fields are nullable and passed through unchanged, so a caller can leave
    /// all three null.
    /// </summary>
    public string? DeletedBy { get; }
    public DateTimeOffset? DeletedAt { get; }
    public bool? DeletedByCurrentUser { get; }
}
