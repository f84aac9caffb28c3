/*
 * Binds hotkey commands to keys and lets each one be activated or deactivated. It runs between
 * Start and Stop and publishes presses as an observable of commands.
 */
using System;
using System.Windows.Input;

namespace valviRel.ServiceLayer.Services
{
    public interface IGlobalHotkeyService : IDisposable
    {
        void Start();
        void Stop();

        bool IsRunning { get; }
        void ActivateHotkey(HotkeyCommand hotkeyCommand);
        void DeactivateHotkey(HotkeyCommand hotkeyCommand);
        void SetHotkey(HotkeyCommand hotkeyCommand, Key key);
        IObservable<HotkeyCommand> GetHotkeyPressedObservable();
    }
}
