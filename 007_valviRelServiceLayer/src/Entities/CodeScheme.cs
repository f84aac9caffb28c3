namespace valviRel.ServiceLayer.Entities
{
    /// <summary>The coding scheme of a medical code shown to the user.</summary>
    public enum CodeScheme
    {
        None,
        Read
    }
}
