/*
 * Holds the result of one batch of commands run against a content model: the model before, the
 * ContentCommandProcessResult array, and the model after.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System.Collections.Immutable;

    public class ContentApplyCommandResult
    {
        public ContentApplyCommandResult(ContentModel inputModel, ImmutableArray<ContentCommandProcessResult> commandResults, ContentModel outputModel)
        {
            this.InputModel = inputModel;
            this.CommandResults = commandResults;
            this.OutputModel = outputModel;
        }

        public ContentModel InputModel { get; }

        public ImmutableArray<ContentCommandProcessResult> CommandResults { get; }

        public ContentModel OutputModel { get; }
    }
}
