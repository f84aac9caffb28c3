/*
 * Builds an IHubConnection from a URL, cookies and a web proxy flag.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace valviRel.ServiceLayer.HubClients
{
    public interface IHubConnectionFactory
    {
        IHubConnection BuildConnection(Uri url, IEnumerable<Cookie> cookies, bool useWebProxy);
    }
}
