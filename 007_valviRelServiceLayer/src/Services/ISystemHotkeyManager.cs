/*
 * Registers and unregisters individual keys, can clear them all, runs between Start and Stop, and
 * raises HotkeyPressed with the pressed key.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    public interface ISystemHotkeyManager : IDisposable
    {
        bool IsRunning { get; }
        void Start();
        void Stop();
        void RegisterKey(Key key);
        void UnregisterKey(Key key);
        void ClearAllKeys();
        event EventHandler<Key> HotkeyPressed;
    }
}
