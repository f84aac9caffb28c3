/*
 * A view model with nothing to release: the constructor stores Disposable.Empty, so Dispose does
 * nothing but still meets the IDisposable contract.
 */
using System;
using System.Reactive.Disposables;

namespace valviRel.UI.ExternalEmail
{
    public class UpdatedContactSuccessViewModel : IDisposable
    {
        private readonly IDisposable _disposable;

        public UpdatedContactSuccessViewModel()
        {
            _disposable = Disposable.Empty;
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
