/*
 * Record holding one mutable, untyped payload; record equality compares that field.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public record MixpanelObject
    {
        public object StructuredData;
    }
}
