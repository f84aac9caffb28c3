namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// The message-a-patient workflow (tab) in use. It is converted to and from the domain's
    /// AdviceType by member name (CastEnumDirect), so the shared names must match.
    /// </summary>
    public enum ActiveWorkflow
    {
        None,
        SMS,
        Florey,
        VideoConsult,
        SelfBook,
        Unknown
    }
}
