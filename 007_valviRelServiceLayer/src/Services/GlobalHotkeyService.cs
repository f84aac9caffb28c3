using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Serilog;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// Binds keys to hotkey commands and keeps the bindings (key and active flag for each command)
    /// in local persistence. While running, the keys of the active commands are registered with the
    /// system hotkey manager, and each press of one is published as its command.
    /// </summary>
    public sealed class GlobalHotkeyService : IGlobalHotkeyService
    {
        private static readonly object _instanceLock = new object();
        private static GlobalHotkeyService _instance;

        private readonly object _lock = new object();
        private readonly ILocalPersistence _localPersistence;
        private readonly ISystemHotkeyManager _systemHotkeyManager;
        private readonly Dictionary<HotkeyCommand, HotkeyConfiguration> _configurations = new Dictionary<HotkeyCommand, HotkeyConfiguration>();
        private readonly HashSet<Key> _registeredKeys = new HashSet<Key>();
        private readonly Subject<HotkeyCommand> _hotkeyPressed = new Subject<HotkeyCommand>();

        public static GlobalHotkeyService GetInstance(ILocalPersistence localPersistence, ISystemHotkeyManager systemHotkeyManager)
        {
            lock (_instanceLock)
            {
                return _instance ??= new GlobalHotkeyService(localPersistence, systemHotkeyManager);
            }
        }

        private GlobalHotkeyService(ILocalPersistence localPersistence, ISystemHotkeyManager systemHotkeyManager)
        {
            _localPersistence = localPersistence;
            _systemHotkeyManager = systemHotkeyManager;
            foreach (var configuration in localPersistence.GetHotkeyConfigurations() ?? Array.Empty<HotkeyConfiguration>())
            {
                _configurations[configuration.Command] = configuration;
            }
        }

        public bool IsRunning { get; private set; }

        public void Start()
        {
            lock (_lock)
            {
                if (IsRunning) return;
                _systemHotkeyManager.HotkeyPressed += _OnHotkeyPressed;
                _systemHotkeyManager.Start();
                IsRunning = true;
                _UpdateRegisteredKeys();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (!IsRunning) return;
                IsRunning = false;
                _systemHotkeyManager.HotkeyPressed -= _OnHotkeyPressed;
                _systemHotkeyManager.ClearAllKeys();
                _registeredKeys.Clear();
                _systemHotkeyManager.Stop();
            }
        }

        public void ActivateHotkey(HotkeyCommand hotkeyCommand) => _Change(hotkeyCommand, c => c.IsActive = true, Key.None, true);

        public void DeactivateHotkey(HotkeyCommand hotkeyCommand) => _Change(hotkeyCommand, c => c.IsActive = false, Key.None, false);

        public void SetHotkey(HotkeyCommand hotkeyCommand, Key key) => _Change(hotkeyCommand, c => c.Key = key, key, false);

        public IObservable<HotkeyCommand> GetHotkeyPressedObservable() => _hotkeyPressed.AsObservable();

        public void Dispose()
        {
            Stop();
            _hotkeyPressed.OnCompleted();
        }

        /// <summary>
        /// A command with no binding yet gets one (Key.None until a key is set), so activation
        /// and key can arrive in either order.
        /// </summary>
        private void _Change(HotkeyCommand command, Action<HotkeyConfiguration> change, Key newKey, bool newIsActive)
        {
            lock (_lock)
            {
                if (_configurations.TryGetValue(command, out var configuration))
                {
                    change(configuration);
                }
                else
                {
                    _configurations[command] = new HotkeyConfiguration(newKey, command, newIsActive);
                }
                Log.Information("[Hotkey] {Configuration}", _configurations[command]);
                _localPersistence.SetHotkeyConfigurations(_configurations.Values.ToArray());
                _UpdateRegisteredKeys();
            }
        }

        private void _UpdateRegisteredKeys()
        {
            if (!IsRunning) return;
            var wanted = new HashSet<Key>(_configurations.Values.Where(x => x.IsActive && x.Key != Key.None).Select(x => x.Key));
            foreach (var key in _registeredKeys.Where(x => !wanted.Contains(x)).ToList())
            {
                _systemHotkeyManager.UnregisterKey(key);
                _registeredKeys.Remove(key);
            }
            foreach (var key in wanted.Where(x => !_registeredKeys.Contains(x)).ToList())
            {
                _systemHotkeyManager.RegisterKey(key);
                _registeredKeys.Add(key);
            }
        }

        private void _OnHotkeyPressed(object sender, Key key)
        {
            List<HotkeyCommand> commands;
            lock (_lock)
            {
                commands = _configurations.Values.Where(x => x.IsActive && x.Key == key).Select(x => x.Command).ToList();
            }
            foreach (var command in commands)
            {
                _hotkeyPressed.OnNext(command);
            }
        }
    }
}
