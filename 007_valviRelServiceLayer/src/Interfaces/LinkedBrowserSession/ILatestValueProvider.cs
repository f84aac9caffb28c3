/*
 * Declares a holder of one value of T that can be updated, read as the latest value and observed.
 */
using System;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface ILatestValueProvider<T>
    {
        IObservable<T> Changes();
        T LatestValue { get; }
        void Update(T value);
    }
}
