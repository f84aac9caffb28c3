/*
 * Represents a template's folder location as an ordered list of folders. GetDisplay joins their
 * names with " > ", so folders A then B display as "A > B", and an empty list gives an empty
 * string.
 */
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.ServiceLayer.Entities
{
    public class MessageTemplatePath
    {
        public MessageTemplatePath(ImmutableArray<MessageTemplateFolder> folders)
        {
            Folders = folders;
        }

        public ImmutableArray<MessageTemplateFolder> Folders { get; }

        public string GetDisplay()
        {
            return string.Join(" > ", Folders.Select(x => x.Name));
        }
    }

    public class MessageTemplateFolder
    {
        public MessageTemplateFolder(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
