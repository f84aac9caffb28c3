/*
 * Holds the latest conversation id, starting as an empty string. Changes exposes the base stream
 * and uses BindOnDispose to reset the value to an empty string when a subscription is disposed.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public class ConversationIdProvider : LatestValueProvider<string>, IConversationIdProvider
    {
        public ConversationIdProvider() : base("")
        {
        }

        public IObservable<string> Changes()
            => base.Changes()
                .BindOnDispose(() => Update(""));
    }
}
