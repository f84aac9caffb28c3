/*
 * Builds hub connections for URLs whose absolute form contains /practicehub or /push/hub,
 * returning a new StubPracticeHubConnection each time. Every connection it returns shares one
 * StubPatientThreadModel. That model is created on the first matching call and disposed with the
 * factory. Cookies and the proxy flag are ignored.
 */
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Net;

namespace valviRel.ServiceLayer.HubClients
{
    /// <summary>
    /// Unit testable version of <see cref="HubConnectionFactory"/> for unit testing
    /// </summary>
    public class StubHubConnectionFactory : IHubConnectionFactory, IDisposable
    {
        readonly ISchedulerProvider _schedulerProvider;
        readonly Lazy<StubPatientThreadModel> _patientThreadModel;

        public StubHubConnectionFactory(
            ISchedulerProvider schedulerProvider,
            IIdentityProvider identityProvider,
            IClinicalSystemProvider clinicalSystemProvider,
            IPatientProvider patientProvider,
            IWebSystemCalls webSystemCalls,
            IApiConstants apiConstants,
            IReadAppSettings appSettings)
        {
            _schedulerProvider = schedulerProvider;
            // Only the lambda is captured here, so the model and the providers it takes are not
            // used until a connection is first requested.
            this._patientThreadModel = LazyHelper.Create(
                () => new StubPatientThreadModel(
                    identityProvider,
                    clinicalSystemProvider,
                    patientProvider,
                    webSystemCalls,
                    apiConstants,
                    appSettings));
        }

        public IHubConnection BuildConnection(Uri url, IEnumerable<Cookie> cookies, bool useWebProxy)
        {
            var urlString = url.AbsoluteUri;

            // Contains is case-sensitive, so a path spelled /PracticeHub does not match and
            // reaches the exception below.
            if (urlString.Contains("/practicehub") || urlString.Contains("/push/hub"))
            {
                return new StubPracticeHubConnection(_schedulerProvider, _patientThreadModel.Value);
            }
          
            throw new NotImplementedException($"StubHubConnection Url unhandled: {url}");
        }
        public void Dispose()
        {
            // Disposes the model only if a connection was ever built, so an unused factory creates
            // nothing while disposing.
            this._patientThreadModel.IfCreatedDo(x => x.Dispose());
        }
    }
}
