/*
 * Reception-content manager: passes every dependency straight to the generic manager, which
 * handles caching, polling and pushing through the reception definition. It adds one extra path
 * for uploading templates against national codes.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using Valvirel.Desktop.PublicDto;
using System.Collections.Immutable;
using System.Threading.Tasks;


namespace valviRel.ServiceLayer.WebContentManager
{
    public class ReceptionContentManager
        : WebContentManager<string, ContentGetObject, ContentPostStateStructured>,
        IReceptionContentManager
    {
        public ReceptionContentManager(
            ISchedulerProvider schedulerProvider,
            IOrganisationWebChangeService organisationWebChangeService,
            ISystemCalls systemCalls,
            IApiClient apiClient,
            IFileContentManagerFactory fileContentManagerFactory,
            IReceptionContentDefintion receptionContentDefintion)
            : base(
                schedulerProvider,
                organisationWebChangeService,
                systemCalls,
                apiClient,
                fileContentManagerFactory,
                receptionContentDefintion)
        {

        }

        /// <summary>
        /// Goes straight to the API client and, unlike PushDataToServer, does not force a server
        /// refresh afterwards.
        /// </summary>
        public async Task<Result> UploadTemplateContent(ContentPostStateStructured pushData, ImmutableArray<string> nationalCodes)
        {
            var content = ReceptionContentDefintion.CreateContentTemplatePostObject(pushData, nationalCodes);
            return await _apiClient.PushTemplateUpload(content);
        }

        /// <summary>
        /// Nothing extra to release; the base Dispose calls this last.
        /// </summary>
        protected override void _DerivedDispose()
        {

        }
    }
}
