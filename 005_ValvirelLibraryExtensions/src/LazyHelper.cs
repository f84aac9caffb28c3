using System;
using System.Threading;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Builds and evaluates Lazy values. Thread safe (one creation, all threads see it) unless
    /// isThreadSafe is false.
    /// </summary>
    public static class LazyHelper
    {
        public static Lazy<T> Create<T>(Func<T> fnCreate, bool isThreadSafe = true) =>
            new Lazy<T>(fnCreate, isThreadSafe ? LazyThreadSafetyMode.ExecutionAndPublication : LazyThreadSafetyMode.None);

        /// <summary>
        /// A Lazy whose value is already created.
        /// </summary>
        public static Lazy<T> CreateEager<T>(T value, bool isThreadSafe = true)
        {
            var lazy = Create(() => value, isThreadSafe);
            _ = lazy.Value;
            return lazy;
        }

        /// <summary>
        /// Runs the action once, on the first evaluation.
        /// </summary>
        public static Lazy<Unit> CreateUnit(Action action, bool isThreadSafe = true) =>
            Create(() =>
            {
                action();
                return Unit.Instance;
            }, isThreadSafe);

        public static T Evaluate<T>(this Lazy<T> lazy) => lazy.Value;

        /// <summary>
        /// Runs the action on the value only when it was created already; never creates it.
        /// </summary>
        public static void IfCreatedDo<T>(this Lazy<T> lazy, Action<T> action)
        {
            if (lazy.IsValueCreated)
            {
                action(lazy.Value);
            }
        }
    }
}
