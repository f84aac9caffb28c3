/*
 * Builds SignalR hub connections for a given URL and returns them wrapped as IHubConnection
 * through the Wrap extension. While configuring the connection's HTTP options it adds the caller's
 * cookies, sends the application name and version from the application context provider as
 * headers, and, if asked, routes traffic through a web proxy that uses the default credentials.
 * Serilog logging is attached to the builder only when the app settings turn on verbose logging.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
 using Serilog;

 namespace valviRel.ServiceLayer.HubClients
{
    public class HubConnectionFactory : IHubConnectionFactory
    {
        private readonly valviRel.Domain.IReadAppSettings _appSettings;
        private readonly IApplicationContextProvider _applicationContextProvider;

        public HubConnectionFactory(valviRel.Domain.IReadAppSettings appSettings,
            IApplicationContextProvider applicationContextProvider)
        {
            _appSettings = appSettings;
            _applicationContextProvider = applicationContextProvider;
        }
        
        public IHubConnection BuildConnection(Uri url, IEnumerable<Cookie> cookies, bool useWebProxy)
        {
            // When LogVerbose is false the builder is left with no logging configured, so the
            // connection writes nothing to Serilog.
            var hubConnectionBuilder = _appSettings.LogVerbose
                ? new HubConnectionBuilder().ConfigureLogging(lb => lb.AddSerilog())
                : new HubConnectionBuilder();
            
            var hubConnection = hubConnectionBuilder.WithUrl(url,
                options =>
                {
                    _AddCookiesAndHeaders(options, cookies, useWebProxy);
                })
                .Build();

            return hubConnection.Wrap();
        }

        private void _AddCookiesAndHeaders(HttpConnectionOptions options, IEnumerable<Cookie> cookies, bool useWebProxy)
        {
            cookies.ForEach(c => options.Cookies.Add(c));

            // If the provider returns no context, the null-conditional reads leave both appName
            // and appVersion null, and those nulls are what get added as header values.
            var applicationContext = _applicationContextProvider.GetContext();
            
            var appName = applicationContext?.ApplicationName;
            var appVersion = applicationContext?.ApplicationVersion?.ToString();

            options.Headers.Add("app-name", appName);
            options.Headers.Add("app-version", appVersion);

            // Without this flag no proxy is set here and the options keep whatever proxy default
            // they already had.
            if (useWebProxy)
            {
                options.Proxy = new WebProxy
                {
                    UseDefaultCredentials = true
                };
            }
        }
    }
}
