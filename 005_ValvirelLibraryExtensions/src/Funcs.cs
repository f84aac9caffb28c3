/*
 * Supplies placeholder delegates for callback slots: the Empty overloads discard zero to two
 * arguments and return the cached Unit.Instance, and Bind wraps a value or a factory in a
 * FuncCapture whose Run overloads likewise discard arguments and return its result.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public static class Funcs
    {
        static private Unit _unit { get; } = Unit.Instance;

        static public Unit Empty() => _unit;

        static public Unit Empty<T>(T ignore) => _unit;

        static public Unit Empty<T1, T2>(T1 ignore1, T2 ignore2) => _unit;

        static public Unit Empty1<T>(T ignore) => _unit;

        static public Unit Empty2<T1, T2>(T1 ignore1, T2 ignore2) => _unit;

        /// <summary>
        /// The value is captured once, so each Run returns that same value; the Func overload below
        /// calls func again on every Run.
        /// </summary>
        static public FuncCapture<T> Bind<T>(T value) => new FuncCapture<T>(()=>value);

        static public FuncCapture<T> Bind<T>(Func<T> func) => new FuncCapture<T>(func);

        public class FuncCapture<TOut>
        {
            readonly Func<TOut> _func;

            public FuncCapture(Func<TOut> func) => _func = func;

            public TOut Run() => _func();

            public TOut Run<T>(T ignore) => _func();

            public TOut Run<T1, T2>(T1 ignore1, T2 ignore2) => _func();

            public TOut Run1<T>(T ignore) => _func();

            public TOut Run2<T1, T2>(T1 ignore1, T2 ignore2) => _func();
        }
    }
}
