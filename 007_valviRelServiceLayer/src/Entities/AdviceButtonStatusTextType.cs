namespace valviRel.ServiceLayer.Entities
{
    /// <summary>The severity of an advice button's status text.</summary>
    public enum AdviceButtonStatusTextType
    {
        None,
        OK,
        Info,
        Warning,
        Error
    }
}
