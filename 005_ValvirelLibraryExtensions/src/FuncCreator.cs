/*
 * Small delegate and expression-tree utilities. FuncCreator and ExpressionCreator return their
 * argument unchanged; their generic parameters fix the lambda's type so that var can hold it.
 * ExpressionHelper composes selectors and pulls names out of expression bodies. Actions supplies
 * no-op callbacks and adapters that discard their arguments.
 */
using System;
using System.Linq.Expressions;
using Serilog;

namespace Valvirel.Library.Extensions
{
    public static class FuncCreator
    {
        /// <summary>
        /// Identity function that ToDictionaryOnKey and ToConcurrentDictionary use as the value
        /// selector.
        /// </summary>
        public static T PassThrough<T>(T item) => item;
        public static Func<T> Build<T>(Func<T> fn) => fn;
    }

    /// <summary>
    /// Used to aid in generic type inference for func delegates.
    /// e.g. If you define <code>Func<int, outType> toSomething = i => " " + i;</code>
    /// Since out type can't be inferred, it is treated as an object
    /// </summary>
    /// <typeparam name="T">The type of the args of the Func to create</typeparam>
    public static class FuncCreator<T>
    {
        /// <summary>
        /// Only U is inferred: var f = FuncCreator&lt;int&gt;.Build(i =&gt; " " + i) gives a
        /// Func&lt;int, string&gt;.
        /// </summary>
        public static Func<T, U> Build<U>(Func<T, U> fnCreate) => fnCreate;
    }

    public static class FuncCreator<T, U>
    {
        public static Func<T, U, V> Build<V>(Func<T, U, V> fnCreate) => fnCreate;
    }

    public static class FuncCreator<T, U, V>
    {
        public static Func<T, U, V, W> Build<W>(Func<T, U, V, W> fnCreate) => fnCreate;
    }

    public static class FuncCreator<T, U, V, W>
    {
        public static Func<T, U, V, W, X> Build<X>(Func<T, U, V, W, X> fnCreate) => fnCreate;
    }

    public static class ExpressionCreator<T>
    {
        public static Expression<Func<T, U>> Build<U>(Expression<Func<T, U>> expression) => expression;
    }
    
    public static class ExpressionHelper
    {
        /// <summary>
        /// Builds source =&gt; second(first(source), source) from Invoke nodes that share one
        /// parameter; for example, p =&gt; p.Name composed with (n, p) =&gt; n.Length + p.Age.
        /// </summary>
        public static Expression<Func<TSource, TReturn>> ComposeWith<TSource, TIntermediate, TReturn>(this Expression<Func<TSource, TIntermediate>> firstSelector, Expression<Func<TIntermediate, TSource, TReturn>> secondSelector)
        {
            var param = Expression.Parameter(typeof(TSource), "source");
            var newFirstSelector = Expression.Invoke(firstSelector, param);
            var composedSelector = Expression.Invoke(secondSelector, newFirstSelector, param);
            return Expression.Lambda<Func<TSource, TReturn>>(body: composedSelector, parameters: param);
        }

        /// <summary>
        /// Compiles fnBind on every call and evaluates it against input.
        /// </summary>
        public static (string propertyName, TOut propertyValue) GetPropertyNameAndValue<TIn, TOut>(TIn input, Expression<Func<TIn, TOut>> fnBind) =>
            (GetPropertyName(fnBind), fnBind.Compile()(input));
        
        /// <summary>
        /// Accepts only a body that is a direct member access: () =&gt; order.Total gives ("Total",
        /// its value); anything else is logged and throws ArgumentException.
        /// </summary>
        public static (string propertyName, TOut propertyValue) GetPropertyNameAndValue<TOut>(this Expression<Func<TOut>> fnBind)
        {
            var propertyName = (fnBind.Body as MemberExpression)?.Member.Name;
            if (propertyName == null)
            {
                Log.Error("Could not GetProperty from expression body. Body Type: {bodyType}", fnBind.Body.GetType());
                throw new ArgumentException(nameof(fnBind));
            }
            var propertyValue = fnBind.Compile()();
            return (propertyName, propertyValue);
        }
        
        /// <summary>
        /// Expects a unary body wrapping a method call whose target is a constant MethodInfo; any
        /// other shape fails a cast with InvalidCastException.
        /// </summary>
        public static string GetMethodName<T>(this Expression<T> fnBind)
        {
            var expression = (ConstantExpression)((MethodCallExpression)((UnaryExpression)fnBind.Body).Operand).Object;
            var methodInfo = (System.Reflection.MethodInfo) expression?.Value;
            string methodName = methodInfo?.Name;
            
            return methodName;
        }

        /// <summary>
        /// Also accepts a conversion around the member, as when an int property is returned as
        /// object; for x.A.B it returns "B".
        /// </summary>
        public static string GetPropertyName<T>(this Expression<T> fnBind)
        {
            // Type information is preserved to nearly eliminate risk of runtime errors.
            return (fnBind.Body as MemberExpression 
                ?? (fnBind.Body as UnaryExpression)?.Operand as MemberExpression)?.Member.Name
                ?? Error(fnBind);

            // Typed to return string so it can sit on the right of ??; it always throws.
            string Error<T2>(Expression<T2> _fnBind)
            {
                Log.Error("Could not GetProperty from expression body. Body Type: {bodyType}", _fnBind.Body.GetType());
                throw new ArgumentException(nameof(fnBind));
            }
        }
    }
    
    public static class Actions
    {
        public static void Empty() {}
        public static void Empty<T>(T ignore) {}
        public static void Empty<T1, T2>(T1 ignore1, T2 ignore2) {}
        public static void Empty<T1, T2, T3>(T1 ignore1, T2 ignore2, T3 ignore3) {}
        public static void Empty<T1, T2, T3, T4>(T1 ignore1, T2 ignore2, T3 ignore3, T4 ignore) {}
        public static ActionCapture Bind(Action action) => new ActionCapture(action);
        /// <summary>
        /// Runs the captured action on every call, discarding the one or two arguments so it fits
        /// those callback shapes.
        /// </summary>
        public class ActionCapture
        {
            private readonly Action _action;
            public ActionCapture(Action action) => _action = action;
            public void Run<T>(T ignore) => _action();
            public void Run<T1, T2>(T1 ignore1, T2 ignore2) => _action();
        }
    }
}
