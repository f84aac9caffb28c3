/*
 * Adapter that lets a lambda be attached to an event expecting a (sender, args) handler, by
 * subscribing OnRaised.
 */
using System;

namespace valviRel.UI
{
    // https://stackoverflow.com/questions/1952079/expected-event-handler-not-being-called/1952118#1952118
    public class EventCapture<TArgs> where TArgs : EventArgs
    {
        private readonly Action<object, TArgs> _fnOnRaised;

        /// <summary>
        /// The shorter constructors chain into the full one and drop the sender, and in the first
        /// case the args as well.
        /// </summary>
        public EventCapture(Action fnOnRaised) : this((_, __) => fnOnRaised()) { }
        public EventCapture(Action<TArgs> fnOnRaised) : this((_, args) => fnOnRaised(args)) { }
        public EventCapture(Action<object, TArgs> fnOnRaised)
        {
            _fnOnRaised = fnOnRaised;
        }

        public void OnRaised(object sender, TArgs args)
        {
            _fnOnRaised(sender, args);
        }
    }
}
