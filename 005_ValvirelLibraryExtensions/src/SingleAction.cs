/*
 * Wraps an action so it runs at most once even with concurrent callers: Interlocked.Exchange swaps
 * the stored delegate for null atomically, so only the first caller receives it.
 */
using System;
using System.Threading;

namespace Valvirel.Library.Extensions
{
    public class SingleAction
    {
        static public SingleAction Create(Action action) => new SingleAction(action);

        Action _single;

        public SingleAction(Action action) => _single = action;

        public void Action()
        {
            var original = Interlocked.Exchange(ref _single, null);
            original?.Invoke();
        }
    }
}
