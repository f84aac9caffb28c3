using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using Valvirel.Desktop.PublicDto;

namespace valviRel.ServiceLayer.Content
{
    public interface IContentModelConverter
    {
        ContentQueryModel CreateQueryModel(ContentModel? contentModel, ImmutableHashSet<string> historicVersionIds);
    }
}
