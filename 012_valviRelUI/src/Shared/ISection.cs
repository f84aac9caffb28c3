using System;

namespace valviRel.UI.Shared
{
    /// <summary>
    /// None is the default zero value, so an unset section type reads as None.
    /// </summary>
    public enum SectionType
    {
        None,
        Text,
        Tag,
        Markdown
    }

    public interface ISection
    {
        SectionType Type { get; }
    }

    /// <summary>
    /// A section that compares by value with sections of its own kind.
    /// </summary>
    public interface ISection<T> : ISection, IEquatable<T>
    {
    }
}
