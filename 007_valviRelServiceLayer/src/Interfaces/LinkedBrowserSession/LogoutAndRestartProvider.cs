/*
 * Broadcasts a logout-and-restart signal: Trigger ticks a Unit through one shared subject, and
 * subscribers to Changes see it until Dispose releases the subject.
 */
using System;
using System.Reactive.Subjects;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public class LogoutAndRestartProvider : ILogoutAndRestartProvider
    {
        public IObservable<Unit> Changes() => _logoutSubject.SafeObservable();

        public void Trigger()
        {
            _logoutSubject.TickUnit();
        }

        public void Dispose()
        {
            _logoutSubject?.Dispose();
        }
        private readonly DisposeSafeSubject<Unit> _logoutSubject = DisposeSafe.CreateSubject<Unit>();
    }
}
