namespace valviRel.Domain
{
    /// <summary>
    /// Names one group of consultation items; keys compare by reference, so each group is created
    /// once and shared.
    /// </summary>
    public sealed class RepositoryGroupKey
    {
        private RepositoryGroupKey(string name) => Name = name;

        public string Name { get; }

        public static RepositoryGroupKey Create(string name) => new RepositoryGroupKey(name);
    }
}
