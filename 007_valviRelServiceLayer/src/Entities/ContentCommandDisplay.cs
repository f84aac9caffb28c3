/*
 * Read-only bundle for displaying a content command: the command data, its result type, a result
 * message and a description, all passed straight through the constructor without checks.
 */
using Valvirel.Desktop.PublicDto;

namespace valviRel.ServiceLayer.Entities
{
    public class ContentCommandDisplay
    {
        public ContentCommandDisplay(ContentCommandData command, ContentResultType resultType, string resultMessage, ContentCommandDescription description)
        {
            Command = command;
            ResultType = resultType;
            ResultMessage = resultMessage;
            Description = description;
        }

        public ContentCommandData Command { get; }
        public ContentResultType ResultType { get; }
        public string ResultMessage { get; }
        public ContentCommandDescription Description { get; }
    }
}
