// ReSharper disable once CheckNamespace
namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Pairs a code string with the scheme it belongs to, and both are fixed once constructed.
    /// </summary>
    public class MedicalCode
    {
        public MedicalCode(string code, CodeScheme scheme)
        {
            this.Code = code;
            this.Scheme = scheme;
        }

        public string Code { get; }
        public CodeScheme Scheme { get; }
    }
}
