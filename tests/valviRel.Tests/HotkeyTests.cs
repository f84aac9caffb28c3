using System;
using System.Collections.Generic;
using System.Windows.Input;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Inbound;
using valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers;
using Xunit;

namespace valviRel.Tests
{
    /// <summary>
    /// Global hotkeys: bindings kept in the registry persistence, keys registered with
    /// the system hotkey manager (a double here: RegisterHotKey needs Windows) and presses
    /// published as commands.
    /// </summary>
    public class HotkeyTests
    {
        private sealed class FakeSystemHotkeyManager : ISystemHotkeyManager
        {
            public readonly HashSet<Key> Keys = new HashSet<Key>();
            public bool IsRunning { get; private set; }
            public event EventHandler<Key> HotkeyPressed;
            public void Start() => IsRunning = true;
            public void Stop() => IsRunning = false;
            public void RegisterKey(Key key) => Keys.Add(key);
            public void UnregisterKey(Key key) => Keys.Remove(key);
            public void ClearAllKeys() => Keys.Clear();
            public void Dispose() { }
            public void Press(Key key) => HotkeyPressed?.Invoke(this, key);
        }

        [Fact]
        public void StoredAndPageSetHotkeysRegisterWhileActiveAndPublishTheirCommands()
        {
            var persistence = new RegistryPersistence();
            var stored = persistence.GetHotkeyConfigurations();
            try
            {
                persistence.SetHotkeyConfigurations(new[] { new HotkeyConfiguration(Key.F9, HotkeyCommand.StartStopDictation, false) });
                var manager = new FakeSystemHotkeyManager();
                var service = GlobalHotkeyService.GetInstance(persistence, manager);
                var pressed = new List<HotkeyCommand>();
                using var subscription = service.GetHotkeyPressedObservable().Subscribe(pressed.Add);
                service.Start();
                Assert.Empty(manager.Keys);

                // The page sets the paste key; a blank recording key keeps the stored F9.
                new UpdateHotkeyMessageHandler(service).HandleMessage(new UpdateHotkeyMessageCommand { PasteTranscriptHotkey = "f10", RecordingHotkey = " " }).Wait();
                service.ActivateHotkey(HotkeyCommand.StartStopDictation);
                service.ActivateHotkey(HotkeyCommand.TransferDictationContent);
                Assert.Equal(new HashSet<Key> { Key.F9, Key.F10 }, manager.Keys);

                manager.Press(Key.F10);
                service.DeactivateHotkey(HotkeyCommand.StartStopDictation);
                Assert.Equal(new HashSet<Key> { Key.F10 }, manager.Keys);
                manager.Press(Key.F9);
                Assert.Equal(new List<HotkeyCommand> { HotkeyCommand.TransferDictationContent }, pressed);

                var saved = new RegistryPersistence().GetHotkeyConfigurations();
                Assert.Contains(saved, x => x.Command == HotkeyCommand.TransferDictationContent && x.Key == Key.F10 && x.IsActive);
                Assert.Contains(saved, x => x.Command == HotkeyCommand.StartStopDictation && x.Key == Key.F9 && !x.IsActive);
                service.Stop();
                Assert.Empty(manager.Keys);
            }
            finally
            {
                persistence.SetHotkeyConfigurations(stored);
            }
        }
    }
}
