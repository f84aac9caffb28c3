/*
 * Classifies keys. Any modifier set other than none or Shift alone counts as a modifier
 * (Ctrl+Shift does), and only A–Z and the top-row D0–D9 count as characters, not the numpad keys.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Valvirel.Library.Extensions;

namespace valviRel.UI
{
    public static class KeyHelpers
    {
        public static bool ModifiersKeysOtherThanShift(ModifierKeys modifierKeys)
        {
            return modifierKeys != ModifierKeys.Shift && modifierKeys != ModifierKeys.None;
        }

        public static bool IsCharacterOrDigit(Key key)
        {
            return key >= Key.A && key <= Key.Z
                || key >= Key.D0 && key <= Key.D9;
        }
    }
}
