/*
 * Bundles a message string, an optional day count, a support-article string and an immutable list
 * of code descriptions, all set once in the constructor with no validation.
 */
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    public class TemplatePreview
    {
        public TemplatePreview(string message, int? delayDays, string floreySupportArticle, ImmutableArray<string> codeDescriptions)
        {
            Message = message;
            DelayDays = delayDays;
            FloreySupportArticle = floreySupportArticle;
            CodeDescriptions = codeDescriptions;
        }

        public string Message { get; }
        public int? DelayDays { get; }
        public string FloreySupportArticle { get; }
        public ImmutableArray<string> CodeDescriptions { get; }
    }
}
