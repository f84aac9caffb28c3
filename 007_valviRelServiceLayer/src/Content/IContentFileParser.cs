using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Content
{
    /// <summary>Reads the reception content (reasons for calling and entity mappings) from a file.</summary>
    public interface IContentFileParser
    {
        WrappedResult<ContentModel> LoadContentModel(string filePath);
    }
}
