/*
 * Turns void delegates of zero, one or two parameters into functions that run the action and then
 * return a value fixed at bind time, so side-effecting work can fill a slot that expects a Func.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public static class ActionsWithFixedReturns
    {
        public static Func<TOut> BindWithFixedReturn<TOut>(this Action action, TOut returnValue) =>
            FuncCreator.Build<TOut>(() =>
            {
                action();
                // The same returnValue captured at bind time is returned on every call; it is not
                // re-evaluated.
                return returnValue;
            });

        public static Func<T1, TOut> BindWithFixedReturn<T1, TOut>(this Action<T1> action, TOut returnValue) =>
            FuncCreator<T1>.Build<TOut>(t1 =>
            {
                action(t1);
                return returnValue;
            });

        public static Func<T1, T2, TOut> BindWithFixedReturn<T1, T2, TOut>(this Action<T1, T2> action, TOut returnValue) =>
            FuncCreator<T1, T2>.Build<TOut>((t1, t2) =>
            {
                action(t1, t2);
                return returnValue;
            });
    }
}
