/*
 * Returns the preview enrolment URL, which is null when it is not set.
 */
namespace Valvirel.PatientMessaging.PublicDto;

public class PreviewFloreyEnrolmentResponse
{
    public string? EnrolmentUrl { get; set; }
}
