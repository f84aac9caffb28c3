namespace valviRel.ServiceLayer.Entities
{
    /// <summary>The content of a thread item; each kind fixes its own Type.</summary>
    public abstract class PatientThreadContent
    {
        public abstract PatientThreadContentType Type { get; }
    }
}
