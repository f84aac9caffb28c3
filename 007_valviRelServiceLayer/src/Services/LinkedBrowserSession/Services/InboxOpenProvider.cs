/*
 * Holds whether the inbox is open, starting as false. Changes passes the base stream through
 * DistinctUntilChangedSafe, so repeated identical values are not sent again.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public class InboxOpenProvider : LatestValueProvider<bool>, IInboxOpenProvider
    {
        public InboxOpenProvider() : base(false)
        {
        }

        public IObservable<bool> Changes()
            => base.Changes()
                .DistinctUntilChangedSafe();
    }
}
