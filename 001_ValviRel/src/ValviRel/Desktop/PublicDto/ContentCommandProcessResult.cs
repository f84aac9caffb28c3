/*
 * Records what one command did to a content model and how to show it. ContentCommandProcessResult
 * can only be built through its Fail, NoChange and Success factories, which set ResultType and
 * Message. ContentCommandDescription holds a readable summary with the value lists before and
 * after the change.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System.Collections.Immutable;

    public class ContentCommandProcessResult
    {
        /// <summary>
        /// Private, so every instance comes from one of the three factories below, which keeps
        /// ResultType consistent with the models it carries.
        /// </summary>
        private ContentCommandProcessResult(ContentResultType resultType, string message, ContentCommandData command, ContentModel inputModel, ContentModel outputModel)
        {
            this.ResultType = resultType;
            this.Message = message;
            this.Command = command;
            this.InputModel = inputModel;
            this.OutputModel = outputModel;
        }

        public ContentResultType ResultType { get; }

        public string Message { get; }

        public ContentCommandData Command { get; }

        public ContentModel InputModel { get; }

        public ContentModel OutputModel { get; }

        /// <summary>
        /// The same model is stored as both input and output, so a failed command leaves
        /// OutputModel identical to InputModel; the error text goes into Message.
        /// </summary>
        public static ContentCommandProcessResult Fail(ContentCommandData command, ContentModel model, string error)
        {
            return new ContentCommandProcessResult(ContentResultType.Failed, error, command, model, model);
        }

        /// <summary>
        /// As with Fail, input and output are the same model; only ResultType and the message text
        /// differ.
        /// </summary>
        public static ContentCommandProcessResult NoChange(ContentCommandData command, ContentModel model, string message)
        {
            return new ContentCommandProcessResult(ContentResultType.NoChange, message, command, model, model);
        }

        /// <summary>
        /// Message is always the empty string here; the change is carried by the two differing
        /// models.
        /// </summary>
        public static ContentCommandProcessResult Success(ContentCommandData command, ContentModel input, ContentModel output)
        {
            return new ContentCommandProcessResult(ContentResultType.Success, "", command, input, output);
        }
    }

    /// <summary>
    /// Commands in these files fill OriginalValue and UpdatedValue with bodies, comment lists or a
    /// single entity name; an empty array stands for no value on that side.
    /// </summary>
    public class ContentCommandDescription
    {
        public ContentCommandDescription(string commandDescription, ImmutableArray<string> originalValue, ImmutableArray<string> updatedValue)
        {
            this.CommandDescription = commandDescription;
            this.OriginalValue = originalValue;
            this.UpdatedValue = updatedValue;
        }

        public string CommandDescription { get; }

        public ImmutableArray<string> OriginalValue { get; }

        public ImmutableArray<string> UpdatedValue { get; }
    }
}
