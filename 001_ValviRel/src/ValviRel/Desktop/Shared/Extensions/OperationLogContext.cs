/*
 * Pushes Serilog LogContext properties for the length of an operation and removes all of them on
 * Dispose. The factory always pushes Operation and OperationUniqueIdentifier, using a new GUID
 * string when no identifier is given. Each Push overload adds one more property and returns the
 * same instance, so calls can be chained inside one using block.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Context;

namespace valviRel.Desktop.Shared.Extensions
{
    public class OperationLogContext
        : IDisposable
    {
        public static OperationLogContext CreateLogContextForOperation(string operationName, string operationUniqueIdentifier = null)
        {
            return new OperationLogContext(operationName, operationUniqueIdentifier);
        }

        /// <summary>
        /// Holds the handle from each PushProperty; disposing a handle takes that property back off
        /// the ambient context.
        /// </summary>
        private readonly ConcurrentBag<IDisposable> _pushes = new ConcurrentBag<IDisposable>();

        private OperationLogContext(string operationName, string operationUniqueIdentifier = null)
        {
            _pushes.Add(LogContext.PushProperty("Operation", operationName));
            _pushes.Add(LogContext.PushProperty("OperationUniqueIdentifier", operationUniqueIdentifier ?? Guid.NewGuid().ToString()));
        }

        public OperationLogContext Push(string propertyName, object propertyValue)
        {
            _pushes.Add(LogContext.PushProperty(propertyName, propertyValue));
            return this;
        }

        public OperationLogContext Push<T>(Expression<Func<T>> propertyExpression)
        {
            // Both name and value come from the expression through ExpressionHelper. The next
            // overload takes only the name from it and logs the supplied value instead.
            var (propertyName, propertyValue) = ExpressionHelper.GetPropertyNameAndValue(propertyExpression);
            _pushes.Add(LogContext.PushProperty(propertyName, propertyValue));
            return this;
        }

        public OperationLogContext Push<T>(Expression<Func<T>> propertyExpression, T value)
        {
            var propertyName = ExpressionHelper.GetPropertyName(propertyExpression);
            _pushes.Add(LogContext.PushProperty(propertyName, value));
            return this;
        }

        public void Dispose()
        {
            _pushes.ForEach(x => x.Dispose());
        }
    }
}
