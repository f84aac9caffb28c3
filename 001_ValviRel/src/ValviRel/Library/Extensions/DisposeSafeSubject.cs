/*
 * Disposal completes subscribers before disposing the subject, because once the base is disposed
 * the OnCompleted call would be skipped.
 */
using System.Reactive.Subjects;

namespace Valvirel.Library.Extensions
{
    public class DisposeSafeSubject<T> : DisposeSafe<Subject<T>>
    {
        public DisposeSafeSubject() : base(new Subject<T>()) { }

        public override void Dispose()
        {
            this.PerformSafeAction(x => x.OnCompleted());
            base.Dispose();
        }
    }
}
