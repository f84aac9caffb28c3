/*
 * Builds icon key strings as compile-time constants by joining a style prefix, an optional group
 * prefix and an icon name. Line and Fill are the two styles; Arrow, Chevron, Eye and Lock add a
 * second dotted segment. Because every value is const, the compiler copies it into each caller at
 * build time, so code compiled against an older string keeps the old value until it is rebuilt.
 */
namespace valviRel.Shared.Constants
{
    /// <summary>
    /// Static holder only, with no instances or state.
    /// </summary>
    public static class ValviRelIcons
    {
        /// <summary>
        /// Outline-style keys; each value is "Line." plus the icon name, so Bell becomes
        /// "Line.Bell".
        /// </summary>
        public static class Line
        {
            /// <summary>
            /// Private, yet Arrow, Chevron and Eye can read it, because nested types see the
            /// private members of their enclosing type.
            /// </summary>
            private const string _linePrefix = "Line.";

            public const string Bell = _linePrefix + "Bell";
            public const string Bin = _linePrefix + "Bin";
            public const string Browser = _linePrefix + "Browser";
            public const string Calendar = _linePrefix + "Calendar";
            public const string Celebrate = _linePrefix + "Celebrate";
            public const string Chat = _linePrefix + "Chat";
            public const string Clock = _linePrefix + "Clock";
            public const string Cog = _linePrefix + "Cog";
            public const string Collapse = _linePrefix + "Collapse";
            public const string Copy = _linePrefix + "Copy";
            public const string Cross = _linePrefix + "Cross";
            public const string Dashboard = _linePrefix + "Dashboard";
            public const string Doctor = _linePrefix + "Doctor";
            public const string Document = _linePrefix + "Document";
            public const string Done = _linePrefix + "Done";
            public const string Error = _linePrefix + "Error";
            public const string Expand = _linePrefix + "Expand";
            public const string Filter = _linePrefix + "Filter";
            public const string Flag = _linePrefix + "Flag";
            public const string Forward = _linePrefix + "Forward";
            public const string Happy = _linePrefix + "Happy";
            /// <summary>
            /// The key is "Line.HealthProfessional" with no space, while Fill.HealthProfessional is
            /// "Fill.Health Professional", so the two keys differ in more than their prefix.
            /// </summary>
            public const string HealthProfessional = _linePrefix + "HealthProfessional";
            public const string Home = _linePrefix + "Home";
            /// <summary>
            /// All capitals, giving the key "Line.ID".
            /// </summary>
            public const string ID = _linePrefix + "ID";
            public const string Info = _linePrefix + "Info";
            public const string Link = _linePrefix + "Link";
            public const string Loader = _linePrefix + "Loader";
            public const string Mail = _linePrefix + "Mail";
            public const string Mailbox = _linePrefix + "Mailbox";
            public const string Medication = _linePrefix + "Medication";
            public const string Mention = _linePrefix + "Mention";
            public const string Menu = _linePrefix + "Menu";
            public const string Message = _linePrefix + "Message";
            public const string Messages = _linePrefix + "Messages";
            public const string Minimise = _linePrefix + "Minimise";
            public const string Minus = _linePrefix + "Minus";
            public const string Off = _linePrefix + "Off";
            public const string On = _linePrefix + "On";
            /// <summary>
            /// Hyphenated with a lower-case second word: "Line.Open-window".
            /// </summary>
            public const string OpenWindow = _linePrefix + "Open-window";
            public const string Order = _linePrefix + "Order";
            public const string Paperclip = _linePrefix + "Paperclip";
            /// <summary>
            /// The key is "Line.Paper-plane".
            /// </summary>
            public const string PaperPlane = _linePrefix + "Paper-plane";
            public const string Pencil = _linePrefix + "Pencil";
            public const string Person = _linePrefix + "Person";
            public const string Phone = _linePrefix + "Phone";
            public const string Photo = _linePrefix + "Photo";
            public const string Plus = _linePrefix + "Plus";
            public const string Record = _linePrefix + "Record";
            public const string Refresh = _linePrefix + "Refresh";
            public const string Reply = _linePrefix + "Reply";
            public const string Sad = _linePrefix + "Sad";
            public const string Save = _linePrefix + "Save";
            public const string Search = _linePrefix + "Search";
            public const string SearchNote = _linePrefix + "SearchNote";
            public const string Send = _linePrefix + "Send";
            public const string Snooze = _linePrefix + "Snooze";
            public const string SomethingWentWrong = _linePrefix + "SomethingWentWrong";
            public const string Star = _linePrefix + "Star";
            public const string Success = _linePrefix + "Success";
            public const string Survey = _linePrefix + "Survey";
            public const string Tag = _linePrefix + "Tag";
            public const string Team = _linePrefix + "Team";
            public const string Tick = _linePrefix + "Tick";
            /// <summary>
            /// The key is "Line.Tick-double".
            /// </summary>
            public const string TickDouble = _linePrefix + "Tick-double";
            public const string Upload = _linePrefix + "Upload";
            public const string Video = _linePrefix + "Video";
            public const string Warning = _linePrefix + "Warning";
            public const string Window = _linePrefix + "Window";

            /// <summary>
            /// Two-level keys: the Line prefix, then "Arrow.", then the direction, so Down gives
            /// "Line.Arrow.Down".
            /// </summary>
            public static class Arrow
            {
                /// <summary>
                /// Visible only inside Arrow; Chevron and Eye declare their own _prefix under the
                /// same name without a clash, because each is scoped to its own class.
                /// </summary>
                private const string _prefix = "Arrow.";

                /// <summary>
                /// Resolves to "Line.Arrow.Bottom-Left" with a capital L, while BottomRight,
                /// TopLeft and TopRight use a lower-case second word.
                /// </summary>
                public const string BottomLeft = Line._linePrefix + _prefix + "Bottom-Left";
                public const string BottomRight = Line._linePrefix + _prefix + "Bottom-right";
                public const string Down = Line._linePrefix + _prefix + "Down";
                public const string Left = Line._linePrefix + _prefix + "Left";
                public const string Right = Line._linePrefix + _prefix + "Right";
                /// <summary>
                /// The key is "Line.Arrow.Top-left".
                /// </summary>
                public const string TopLeft = Line._linePrefix + _prefix + "Top-left";
                public const string TopRight = Line._linePrefix + _prefix + "Top-right";
                public const string Up = Line._linePrefix + _prefix + "Up";
            }

            /// <summary>
            /// Same pattern as Arrow, so Left is "Line.Chevron.Left". The names Down, Left, Right
            /// and Up repeat those in Arrow but give different strings.
            /// </summary>
            public static class Chevron
            {
                private const string _prefix = "Chevron.";

                public const string Down = Line._linePrefix + _prefix + "Down";
                public const string Left = Line._linePrefix + _prefix + "Left";
                public const string Right = Line._linePrefix + _prefix + "Right";
                public const string Up = Line._linePrefix + _prefix + "Up";
            }

            /// <summary>
            /// Open resolves to "Line.Eye.Open" and Closed to "Line.Eye.Closed".
            /// </summary>
            public static class Eye
            {
                private const string _prefix = "Eye.";

                public const string Closed = Line._linePrefix + _prefix + "Closed";
                public const string Open = Line._linePrefix + _prefix + "Open";
            }
        }

        /// <summary>
        /// Filled-style keys; each value is "Fill." plus the name, so Bell becomes "Fill.Bell", a
        /// different key from Line.Bell.
        /// </summary>
        public static class Fill
        {
            /// <summary>
            /// The nested Lock class reads this through the qualified name Fill._fillPrefix.
            /// </summary>
            private const string _fillPrefix = "Fill.";

            public const string Assign = _fillPrefix + "Assign";
            public const string Bell = _fillPrefix + "Bell";
            public const string Directory = _fillPrefix + "Directory";
            public const string Dot = _fillPrefix + "Dot";
            public const string Error = _fillPrefix + "Error";
            public const string Exclamation = _fillPrefix + "Exclamation";
            public const string Flag = _fillPrefix + "Flag";
            /// <summary>
            /// Contains a space: the key is "Fill.Health Professional".
            /// </summary>
            public const string HealthProfessional = _fillPrefix + "Health Professional";
            public const string Home = _fillPrefix + "Home";
            public const string Hospital = _fillPrefix + "Hospital";
            public const string Info = _fillPrefix + "Info";
            public const string More = _fillPrefix + "More";
            public const string Person = _fillPrefix + "Person";
            public const string SearchPerson = _fillPrefix + "SearchPerson";
            public const string Star = _fillPrefix + "Star";
            public const string Success = _fillPrefix + "Success";
            public const string Team = _fillPrefix + "Team";
            /// <summary>
            /// The member names spell the number out, but the keys begin with a digit:
            /// "Fill.3-column" and "Fill.2-column".
            /// </summary>
            public const string ThreeColumn = _fillPrefix + "3-column";
            public const string TwoColumn = _fillPrefix + "2-column";
            public const string Unknown = _fillPrefix + "Unknown";
            public const string Warning = _fillPrefix + "Warning";

            /// <summary>
            /// Three-segment keys, so Locked is "Fill.Lock.Locked".
            /// </summary>
            public static class Lock
            {
                private const string _prefix = "Lock.";

                /// <summary>
                /// Each value is Fill._fillPrefix + "Lock." + the name, so Allowed gives
                /// "Fill.Lock.Allowed".
                /// </summary>
                public const string Allowed = Fill._fillPrefix + _prefix + "Allowed";
                public const string Denied = Fill._fillPrefix + _prefix + "Denied";
                public const string Locked = Fill._fillPrefix + _prefix + "Locked";
                public const string Unlocked = Fill._fillPrefix + _prefix + "Unlocked";
            }
        }
    }
}
