/*
 * Lists where an analytics event was raised: app, server or web.
 */
namespace Valvirel.Library.Extensions.Analytics;

public enum EventSource
{
    App,
    Server,
    Web,
}
