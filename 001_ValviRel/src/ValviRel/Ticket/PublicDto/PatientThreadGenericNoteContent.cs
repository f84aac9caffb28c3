/*
 * Generic note content: markdown text, an optional theme, a display sender and a badge that may be
 * null and has its own level. Type is always GenericNote. GenericNoteTheme and BadgeLevel share
 * member names, but they are separate enums that do not convert implicitly.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadGenericNoteContent: PatientThreadContent
    {
        public enum GenericNoteTheme
        {
            Information,
            Warning,
            Alarm,
        }

        public enum BadgeLevel
        {
            Information,
            Warning,
            Alarm,
        }

        public string Markdown { get; set; }
        public GenericNoteTheme? Theme { get; set; }
        public string DisplaySender { get; set; }
        public override PatientThreadContentType Type => PatientThreadContentType.GenericNote;

        public BadgeConfig Badge { get; set; }

        public record BadgeConfig([Required] string BadgeText, BadgeLevel Level);
    }
}
