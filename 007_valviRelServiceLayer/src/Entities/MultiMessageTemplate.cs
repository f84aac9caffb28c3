namespace valviRel.ServiceLayer.Entities
{
    /// <summary>A template made of several scheduled messages, as listed for the user.</summary>
    public class MultiMessageTemplate
    {
        public MultiMessageTemplate(string id, string title)
        {
            Id = id;
            Title = title;
        }

        public string Id { get; }
        public string Title { get; }
    }
}
