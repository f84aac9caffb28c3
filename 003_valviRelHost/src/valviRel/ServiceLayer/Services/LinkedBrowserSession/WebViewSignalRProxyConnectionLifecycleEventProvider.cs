using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    /// <summary>
    /// The web view's SignalR calls go through the organisation hub (see MessageHandlerFactory),
    /// so its connection state is the proxied connection's lifecycle.
    /// </summary>
    public class WebViewSignalRProxyConnectionLifecycleEventProvider : IWebViewSignalRProxyConnectionLifecycleEventProvider
    {
        private readonly IOrganisationClient _organisationClient;

        public WebViewSignalRProxyConnectionLifecycleEventProvider(IOrganisationClient organisationClient)
        {
            _organisationClient = organisationClient;
        }

        public IObservable<SignalRLifecycleEventsResponse> ConnectionState() =>
            _organisationClient.GetObservableConnectionState(true)
                .Select(state => new SignalRLifecycleEventsResponse { State = (HubConnectionState)state });
    }
}
