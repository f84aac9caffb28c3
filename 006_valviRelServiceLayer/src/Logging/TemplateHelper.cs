/*
 * Builds Serilog message templates directly from tokens instead of parsing template text.
 */
using System.Collections.Immutable;
using System.Linq;
using Serilog.Events;
using Serilog.Parsing;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Logging
{
    internal static class TemplateHelper
    {
        public static MessageTemplate CreateFixedTemplate(string fixedText)
        {
            return new MessageTemplate(fixedText, new MessageTemplateToken[] { new TextToken(fixedText) });
        }

        public static MessageTemplate CreateStableExceptionTemplate(ImmutableArray<string> templateParts, string msgTokenName)
        {
            // For example, parts ["A", "B"] with the name "X" give the text "A : B : " and the raw
            // template "A : B : {X}": one text token followed by one property token.
            var allParts = templateParts.Select(tp => $"{tp} : ").ToJoinedString();
            var msgTemplate = $"{{{msgTokenName}}}";

            var raw = $"{allParts}{msgTemplate}";
            var t1 = new TextToken(allParts);

            var t2 = new PropertyToken(msgTokenName, msgTemplate);

            return new MessageTemplate(raw, new MessageTemplateToken[] { t1, t2 });
        }
    }
}
