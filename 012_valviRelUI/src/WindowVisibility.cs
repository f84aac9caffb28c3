/*
 * Describes a window's visibility as one of four fixed instances. The private constructor blocks
 * any other combination, so instances can be compared by reference.
 */
namespace valviRel.UI
{
    public class WindowVisibility
    {
        /// <summary>
        /// From TopMost to WindowFullyHidden the true flags drop one at a time; Closed alone sets
        /// IsWindowClosed.
        /// </summary>
        public static WindowVisibility TopMost { get; } = new(isActiveAndTopMost: true, isAnyOfWindowVisible: true, isWindowClosed: false);

        public static WindowVisibility AnyOfWindowVisible { get; } = new(isActiveAndTopMost: false, isAnyOfWindowVisible: true, isWindowClosed: false);

        public static WindowVisibility WindowFullyHidden { get; } = new(isActiveAndTopMost: false, isAnyOfWindowVisible: false, isWindowClosed: false);

        public static WindowVisibility Closed { get; } = new(isActiveAndTopMost: false, isAnyOfWindowVisible: false, isWindowClosed: true);

        private WindowVisibility(bool isActiveAndTopMost, bool isAnyOfWindowVisible, bool isWindowClosed)
        {
            IsActiveAndTopMost = isActiveAndTopMost;
            IsAnyOfWindowVisible = isAnyOfWindowVisible;
            IsWindowClosed = isWindowClosed;
        }

        public bool IsActiveAndTopMost { get; }

        public bool IsAnyOfWindowVisible { get; }

        public bool IsWindowClosed { get; }
    }
}
