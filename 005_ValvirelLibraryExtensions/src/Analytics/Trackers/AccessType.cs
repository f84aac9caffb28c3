/*
 * Tells whether access was through Desktop or through a Browser.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

public enum AccessType {
    Desktop,
    Browser
}
