using System;

namespace Valvirel.Library.Extensions.Analytics;

/// <summary>
/// Marks a tracker method that sends an analytics event. A marker only: it changes nothing at run
/// time.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class AnalyticsTrackedAttribute : Attribute
{
}
