/*
 * Immutable pair of a user's id and name, set once at construction.
 */
namespace Valvirel.Desktop.PublicDto
{
    public class ContentUser
    {
        public ContentUser(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
    }
}
