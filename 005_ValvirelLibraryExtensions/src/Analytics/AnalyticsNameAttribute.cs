/*
 * Lets enum members carry an explicit analytics name, and falls back to the member's own name when
 * none is attached.
 */
using Valvirel.Library.Extensions.Extensions;
using System;

namespace Valvirel.Library.Extensions.Analytics
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class AnalyticsNameAttribute : Attribute
    {
        public string Name { get; }

        public AnalyticsNameAttribute(string name)
        {
            Name = name;
        }
    }

    public static class AnalyticsAttributeExtensions
    {
        /// <summary>
        /// A present attribute whose Name is null also falls back to ToString.
        /// </summary>
        public static string GetAnalyticsName(this Enum @enum) =>
            @enum.GetEnumAttributeOfType<AnalyticsNameAttribute>()?.Name
            ?? @enum.ToString();
    }
}
