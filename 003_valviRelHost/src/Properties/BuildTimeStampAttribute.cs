/*
 * Declares an assembly-level attribute holding a build time as a string, which is empty when the
 * parameterless constructor is used.
 */
namespace valviRel.Host.Properties
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly)]
    public class BuildTimeStampAttribute: Attribute
    {
        public BuildTimeStampAttribute(): this(string.Empty)
        {}

        public BuildTimeStampAttribute(string buildTime)
        {
            BuildTime = buildTime;
        }

        public string BuildTime { get; }
    }
}
