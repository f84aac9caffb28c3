using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Serilog.Context;

namespace Valvirel.Library.Extensions
{ 
    /// <summary>
    /// Each Push and Perform method pushes a property onto the ambient LogContext; it stays only
    /// until the returned disposable or the using block ends.
    /// </summary>
    public static class PushProperty
    {
        /// <summary>
        /// Push onto LogContext
        /// </summary>
        /// <returns>A <see cref="LogContext"/> pushed property. Dispose to remove.</returns>
        public static IDisposable Push(string logPropertyName, object logValue)=>
            LogContext.PushProperty(logPropertyName, logValue);
        /// <summary>
        /// Perform an action wrapped in a LogContext fn
        /// </summary>
        public static T PerformWithPushProperty<T>(Func<T> fnPerform, string logPropertyName, object logValue)
        {
            // The property is removed as soon as fnPerform returns or throws, so anything logged
            // after this call does not carry it.
            using (LogContext.PushProperty(logPropertyName, logValue))
                return fnPerform.Invoke();
        }
        /// <summary>
        /// The compiler fills caller with the calling member's name, so the pushed value is that
        /// name unless one is passed in.
        /// </summary>
        public static void PerformWithCallerContext(Action fnPerform, string logPropertyName, [CallerMemberName] string caller= null) => 
            PerformWithPushProperty(fnPerform, logPropertyName, caller);
        public static void PerformWithPushProperty(Action fnPerform, string logPropertyName, object logValue)
        {
            using (LogContext.PushProperty(logPropertyName,logValue))
                fnPerform.Invoke();
        }
        public static Task PerformWithCallerContextAsync(Func<Task> fnPerform, string logPropertyName,
            [CallerMemberName] string caller = null) => PerformWithPushPropertyAsync(fnPerform, logPropertyName, caller);

        /// <summary>
        /// Awaiting inside the using keeps the property in place for the whole asynchronous
        /// operation, not just until the first await.
        /// </summary>
        public static async Task PerformWithPushPropertyAsync(Func<Task> fnPerform, string logPropertyName,
            object logValue)
        {
            using (LogContext.PushProperty(logPropertyName, logValue))
                await fnPerform();
        }

        /// <summary>
        /// Create disposable that pushes onto LogContext all public
        /// properties and fields of <param name="inst">instance</param>
        /// </summary>
        public static IDisposable PushAllPublicDataFromInstance<T>(T inst) =>
            _PushAllPublicDataWithFilter(inst, Array.Empty<string>());

        public static IDisposable PushAllPublicDataFromInstanceExcept<T>(T inst, params string[] filterOutPropertyNames)
            => _PushAllPublicDataWithFilter(inst, filterOutPropertyNames);
        /// <summary>
        /// Names in filterOutPropertyNames must match member names exactly, because the comparison
        /// is ordinal and case-sensitive. Every remaining member is pushed, and the combined
        /// disposable removes them all.
        /// </summary>
        static IDisposable _PushAllPublicDataWithFilter<T>(T inst, string[] filterOutPropertyNames) =>
            ReflectionHelper.GetAllPublicPropertiesAndFields(inst)
                .WhereNot(pp=>filterOutPropertyNames.Contains(pp.Item1))
                .ToImmutableArray(pp=>Push(pp.Item1,pp.Item3))
                .Combine();
        /// <summary>
        /// Returns disposable that pushes onto the LogContext properties from the instance for each property selector provided
        /// The names of the properties expressed by the selectors, and the property values are pushed.
        /// </summary>
        /// <param name="inst">the instance</param>
        /// <param name="arrExpsSelectProperties">Selectors that will be used to retrieve property name and value from the instance</param>
        /// <typeparam name="T">Type of instance. Also is input to the selector expressions</typeparam>
        /// <returns>disposable, or an empty disposable if the instance is null</returns>
        public static IDisposable PushPropertiesFromItem<T>(T inst, params Expression<Func<T, object>>[] arrExpsSelectProperties)
        {
            // A null instance pushes nothing, but callers still get something they can dispose.
            if(inst == null) return EmptyDisposable.Instance;
            // Each selector is reduced to one name and value pair, and that pair is pushed under
            // the selected member's name.
            return arrExpsSelectProperties.Select(expSelectProp =>
            {
                var (logPropertyName, logValue) = ExpressionHelper.GetPropertyNameAndValue(inst, expSelectProp);
                return LogContext.PushProperty(logPropertyName, logValue);
            }).Combine();
        }
    }
}
