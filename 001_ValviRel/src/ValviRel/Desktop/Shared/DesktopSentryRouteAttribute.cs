/*
 * Attribute for tagging a class or method with a DesktopSentryAlertRoute, read back through Route.
 */
using System;

namespace valviRel.Desktop.Shared
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class DesktopSentryRouteAttribute : Attribute
    {
        public DesktopSentryRouteAttribute(DesktopSentryAlertRoute route)
        {
            Route = route;
        }

        public DesktopSentryAlertRoute Route { get; }
    }
}
