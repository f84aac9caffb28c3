using System;
using Valvirel.Library.Extensions;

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

    public static class SubjectProviderExtensions
    {
        /// <summary>Pushes a signal with no data to a provider of Unit.</summary>
        public static void Trigger(this ISubjectProvider<Unit> provider) => provider.Update(Unit.Instance);
    }
}
