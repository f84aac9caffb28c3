/*
 * Attributes for enum members that EnumExtensions reads back by reflection.
 * EnumDescriptionAttribute is read by GetDescription, EnumExtendedDescription by
 * GetExtendedDescription, and EnumDtoValueAttribute by GetDtoValue and TryParseFromDtoValue.
 * AttributeUsage limits each to fields, which is how enum members are declared.
 */
using System;

namespace Valvirel.Library.Extensions
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDescriptionAttribute : Attribute
    {
        public EnumDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EnumExtendedDescription : Attribute
    {
        public EnumExtendedDescription(string extendedDescription)
        {
            ExtendedDescription = extendedDescription;
        }

        public string ExtendedDescription { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDtoValueAttribute : Attribute
    {
        public EnumDtoValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
