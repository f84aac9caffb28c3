/*
 * Holds one hotkey binding: a keyboard key mapped to a command, plus an active flag. Key and
 * IsActive can change after construction, but Command cannot.
 */
using System.Windows.Input;

namespace valviRel.ServiceLayer.Services
{
    public class HotkeyConfiguration
    {
        public HotkeyConfiguration(Key key, HotkeyCommand command, bool isActive)
        {
            Key = key;
            Command = command;
            IsActive = isActive;
        }

        public Key Key { get; set; }

        public HotkeyCommand Command { get; }

        public bool IsActive { get; set; }

        public override string ToString() => $"{Key}->{Command} (Active: {IsActive})";
    }
}
