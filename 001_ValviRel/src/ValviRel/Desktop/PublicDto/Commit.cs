/*
 * Holds the outcome of applying commits to a content model. ContentCommitResult is a command-batch
 * result (input model, per-command results, output model) tagged with a CommitIdentity.
 * ContentApplyCommitResult gathers several commit results between one starting model and one final
 * model.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System.Collections.Immutable;

    public class ContentCommitResult : ContentApplyCommandResult
    {
        public ContentCommitResult(CommitIdentity identity, ContentModel inputModel, ImmutableArray<ContentCommandProcessResult> commands, ContentModel outputModel) : base(inputModel, commands, outputModel)
        {
            this.Identity = identity;
        }

        public CommitIdentity Identity { get; }
    }

    public class ContentApplyCommitResult
    {
        public ContentApplyCommitResult(ContentModel inputModel, ImmutableArray<ContentCommitResult> commitResults, ContentModel outputModel)
        {
            this.InputModel = inputModel;
            this.CommitResults = commitResults;
            this.OutputModel = outputModel;
        }

        public ContentModel InputModel { get; }

        public ImmutableArray<ContentCommitResult> CommitResults { get; }

        public ContentModel OutputModel { get; }
    }
}
