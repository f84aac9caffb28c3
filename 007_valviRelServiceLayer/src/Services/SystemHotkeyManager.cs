using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// System-wide hotkeys through user32 RegisterHotKey/UnregisterHotKey. The keys are
    /// registered against a message-only window created on the thread that calls Start, and
    /// WM_HOTKEY on that window raises HotkeyPressed. Keys registered before Start are kept and
    /// registered when it runs.
    /// </summary>
    public sealed class SystemHotkeyManager : ISystemHotkeyManager
    {
        private const int _wmHotkey = 0x0312;
        private const uint _modNoRepeat = 0x4000;
        private static readonly IntPtr _hwndMessage = new IntPtr(-3);

        private static readonly Lazy<SystemHotkeyManager> _instance = new Lazy<SystemHotkeyManager>(() => new SystemHotkeyManager());
        public static SystemHotkeyManager Instance => _instance.Value;

        // Key -> id passed to RegisterHotKey
        private readonly ConcurrentDictionary<Key, int> _keys = new ConcurrentDictionary<Key, int>();
        private int _nextId;
        private HwndSource _source;

        private SystemHotkeyManager() { }

        public event EventHandler<Key> HotkeyPressed;

        public bool IsRunning => _source != null;

        public void Start()
        {
            if (IsRunning) return;
            _source = new HwndSource(new HwndSourceParameters("valviRelHotkeys") { ParentWindow = _hwndMessage, WindowStyle = 0 });
            _source.AddHook(_WndProc);
            foreach (var pair in _keys)
            {
                _Register(pair.Key, pair.Value);
            }
        }

        public void Stop()
        {
            var source = _source;
            if (source == null) return;
            foreach (var pair in _keys)
            {
                _OnWindowThread(() => UnregisterHotKey(source.Handle, pair.Value));
            }
            _OnWindowThread(() => { source.RemoveHook(_WndProc); source.Dispose(); });
            _source = null;
        }

        public void RegisterKey(Key key)
        {
            var id = _keys.GetOrAdd(key, _ => System.Threading.Interlocked.Increment(ref _nextId));
            if (IsRunning) _Register(key, id);
        }

        public void UnregisterKey(Key key)
        {
            if (_keys.TryRemove(key, out var id) && _source is { } source)
            {
                _OnWindowThread(() => UnregisterHotKey(source.Handle, id));
            }
        }

        public void ClearAllKeys()
        {
            foreach (var key in _keys.Keys)
            {
                UnregisterKey(key);
            }
        }

        public void Dispose()
        {
            Stop();
            _keys.Clear();
        }

        private void _Register(Key key, int id)
        {
            var source = _source;
            var virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
            _OnWindowThread(() =>
            {
                // Another program may already own the key: the hotkey then stays unavailable.
                if (!RegisterHotKey(source.Handle, id, _modNoRepeat, virtualKey))
                {
                    Log.Warning("[Hotkey] Could not register {Key} (error {Error})", key, Marshal.GetLastWin32Error());
                }
            });
        }

        private void _OnWindowThread(Action action)
        {
            var dispatcher = _source?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess()) action();
            else dispatcher.Invoke(action);
        }

        private IntPtr _WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != _wmHotkey) return IntPtr.Zero;
            var id = wParam.ToInt32();
            foreach (var pair in _keys)
            {
                if (pair.Value == id)
                {
                    handled = true;
                    HotkeyPressed?.Invoke(this, pair.Key);
                }
            }
            return IntPtr.Zero;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
