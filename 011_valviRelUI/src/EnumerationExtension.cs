/*
 * XAML markup extension that turns an enum type into an array of value/description pairs, for
 * example as a list source. The type is checked once in the constructor. ProvideValue lists the
 * values in the order Enum.GetValues returns them, and each description comes from its
 * EnumDescriptionAttribute or falls back to the member name.
 */
using System;
using System.Linq;
using System.Windows.Markup;
using Valvirel.Library.Extensions;

namespace valviRel.UI
{
    public class EnumerationExtension : MarkupExtension
    {
        private Type _enumType;

        public EnumerationExtension(Type enumType)
        {
            // The null check has to come here because the setter would fail on null inside
            // Nullable.GetUnderlyingType.
            EnumType = enumType ?? throw new ArgumentNullException(nameof(enumType));
        }

        public Type EnumType
        {
            get { return _enumType; }
            private set
            {
                if (_enumType == value)
                    return;

                // Looks through Nullable<T>, so the enum check is made against the underlying
                // type.
                var enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (enumType.IsEnum == false)
                    throw new ArgumentException("Type must be an Enum.");

                _enumType = value;
            }
        }

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return Enum.GetValues(EnumType)
                .Cast<object>()
                .Select(enumValue => new EnumerationMember
                {
                    Value = enumValue,
                    Description = GetDescription(enumValue)
                })
                .ToArray();
        }

        /// <summary>
        /// Reads the attribute from the field named after the value. For a member without the
        /// attribute, such as Low, it returns "Low".
        /// </summary>
        private string GetDescription(object enumValue)
        {
            var descriptionAttribute = EnumType
                .GetField(enumValue.ToString())
                .GetCustomAttributes(typeof(EnumDescriptionAttribute), false)
                .FirstOrDefault()
                as EnumDescriptionAttribute;

            return descriptionAttribute != null
                ? descriptionAttribute.Description
                : enumValue.ToString();
        }

        public class EnumerationMember
        {
            public string Description { get; set; }
            public object Value { get; set; }
        }
    }
}
