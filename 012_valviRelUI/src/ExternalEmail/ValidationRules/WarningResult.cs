/*
 * Result of a warning rule, made only through None or Warn so that HasWarning matches whether a
 * warning was given.
 */
namespace valviRel.UI.ExternalEmail.ValidationRules
{
    public class WarningResult
    {
        public bool HasWarning { get; }
        public WarningWithLink Warning { get; }

        public static WarningResult None()
        {
            return new WarningResult(false, null);
        }
        
        public static WarningResult Warn(WarningWithLink warning)
        {
            return new WarningResult(true, warning);
        }
        
        private WarningResult(bool hasWarning, WarningWithLink warning)
        {
            HasWarning = hasWarning;
            Warning = warning;
        }
    }
}
