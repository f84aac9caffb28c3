using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    /// <summary>
    /// Base for providers that only pass each update on to the current subscribers, with no
    /// latest value kept (see LatestValueProvider for the one that keeps it).
    /// </summary>
    public abstract class SubjectProvider<T> : ISubjectProvider<T>, IDisposable
    {
        private readonly DisposeSafeSubject<T> _subject = DisposeSafe.CreateSubject<T>();

        public IObservable<T> Changes() => _subject.SafeObservable();

        public void Update(T value) => _subject.SafeOnNext(value);

        public void Dispose() => _subject.Dispose();
    }
}
