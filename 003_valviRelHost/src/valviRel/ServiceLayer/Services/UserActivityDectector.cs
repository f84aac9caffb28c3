using System;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// Reads the time since the user's last keyboard or mouse input (user32 GetLastInputInfo) and
    /// follows the session's lock and unlock events. The lock status is None until the first event.
    /// </summary>
    public class UserActivityDectector : IUserActivityDectector, IDisposable
    {
        private readonly LatestValueObservable<ScreenLockStatus> _lockStatus = LatestValueObservable.CreateStructEquality(ScreenLockStatus.None);
        private readonly Lazy<IDisposable> _sessionSwitchSubscription;

        public UserActivityDectector()
        {
            _sessionSwitchSubscription = new Lazy<IDisposable>(() =>
                Observable.FromEventPattern<SessionSwitchEventHandler, SessionSwitchEventArgs>(h => SystemEvents.SessionSwitch += h, h => SystemEvents.SessionSwitch -= h)
                    .Subscribe(e =>
                    {
                        if (e.EventArgs.Reason == SessionSwitchReason.SessionLock) _lockStatus.Update(ScreenLockStatus.Locked);
                        else if (e.EventArgs.Reason == SessionSwitchReason.SessionUnlock) _lockStatus.Update(ScreenLockStatus.Unlocked);
                    }));
        }

        public TimeSpan GetLastUserInputTime()
        {
            var info = new LastInputInfo { cbSize = (uint)Marshal.SizeOf<LastInputInfo>() };
            if (!GetLastInputInfo(ref info))
                throw new InvalidOperationException("GetLastInputInfo failed");
            // Both tick counts wrap together, so the unsigned difference stays right.
            return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - info.dwTime));
        }

        public IObservable<ScreenLockStatus> GetObservableScreenLockStatus(bool withInitialValue = true)
        {
            _ = _sessionSwitchSubscription.Value;
            return _lockStatus.GetObservable(withInitialValue);
        }

        public void Dispose()
        {
            if (_sessionSwitchSubscription.IsValueCreated) _sessionSwitchSubscription.Value.Dispose();
            _lockStatus.Dispose();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LastInputInfo
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LastInputInfo plii);
    }
}
