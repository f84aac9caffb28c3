/*
 * Groups two enums of self-book property values: request type and time precision.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

public static class SelfBookAnalyticsPropertyValues
{
    public enum SelfBookRequestType
    {
        FaceToFace,
        Telephone
    }

    public enum SelfBookTimePrecision
    {
        ExactTime,
        TimeWindow
    }
}
