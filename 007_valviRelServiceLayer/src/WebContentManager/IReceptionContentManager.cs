/*
 * A web content manager over ContentGetObject data with string versions and structured pushes. It
 * adds an asynchronous template upload that also takes a set of national codes.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using Serilog;
using ContentGetObject = Valvirel.Desktop.PublicDto.ContentGetObject;
using Result = Valvirel.Library.Extensions.Result;

namespace valviRel.ServiceLayer.WebContentManager
{
    public interface IReceptionContentManager : IWebContentManager<ContentGetObject, string, ContentPostStateStructured>
    {
        Task<Result> UploadTemplateContent(ContentPostStateStructured pushData, ImmutableArray<string> nationalCodes);
    }
}
