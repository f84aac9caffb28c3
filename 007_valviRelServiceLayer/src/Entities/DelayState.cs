/*
 * Flags and texts that describe a delay for display.
 */
namespace valviRel.ServiceLayer.Entities
{
    public class DelayState
    {
        /// <summary>
        /// Shared default that cannot be delayed and is not delayed, with null text and hover text,
        /// so code that reads the texts must allow null.
        /// </summary>
        public static DelayState Empty { get; } = new DelayState(canBeDelayed: false, isDelayed: false,delayText: null, delayHoverText: null);
        public DelayState(bool canBeDelayed, bool isDelayed, string delayText, string delayHoverText)
        {
            CanBeDelayed = canBeDelayed;
            IsDelayed = isDelayed;
            DelayText = delayText;
            DelayHoverText = delayHoverText;
        }

        public bool CanBeDelayed { get; }
        public bool IsDelayed { get; }
        public string DelayText { get; }
        public string DelayHoverText { get; }
    }
}
