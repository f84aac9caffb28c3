/*
 * An immutable wrapper exposing the fixed array of PatientAttachment items given to its
 * constructor.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using System.Collections.Immutable;

public class PatientAttachments
{
    public PatientAttachments(ImmutableArray<PatientAttachment> attachments)
    {
        Attachments = attachments;
    }

    public ImmutableArray<PatientAttachment> Attachments { get; }
}
