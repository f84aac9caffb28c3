using System;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    /// <summary>
    /// A change stream without a readable latest value.
    /// </summary>
    public interface ISubjectProvider<T>
    {
        IObservable<T> Changes();

        void Update(T value);
    }
}
