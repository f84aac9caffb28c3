/*
 * The updater's API client adds nothing to the shared client and forwards every dependency
 * unchanged to the base constructor.
 */
using System.Collections.Immutable;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Services;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using Serilog;
using Unit = Valvirel.Library.Extensions.Unit;

namespace valviRel.Updater.Services
{
    public class UpdaterApiClient : ApiClientShared
    {
        /// <summary>
        /// An empty header mutator array is passed, so the base client gets no mutators from the
        /// updater.
        /// </summary>
        public UpdaterApiClient(IApplicationContextProvider applicationContextProvider, IApiConstants apiConstants, ISystemCalls systemCalls, IWebSystemCalls webSystemCalls, ICookieStore cookieStore, IFileDownloader fileDownloader)
            : base(applicationContextProvider, apiConstants, systemCalls, webSystemCalls, cookieStore, fileDownloader, ImmutableArray<IHeaderMutator>.Empty)
        {
        }
    }
}
