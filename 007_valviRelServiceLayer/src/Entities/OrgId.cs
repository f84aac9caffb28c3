namespace valviRel.ServiceLayer.Entities
{
    /// <summary>The server id of an organisation (workspace), compared by value.</summary>
    public sealed record OrgId(int Id)
    {
        public static OrgId Create(int id) => new OrgId(id);

        public override string ToString() => Id.ToString();
    }
}
