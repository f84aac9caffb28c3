/*
 * Holds a medical record as a raw XML string, together with the principal system type it came
 * from.
 */
namespace valviRel.Domain
{
    public class RawMedicalRecord
    {
        public RawMedicalRecord(string xml, PrincipalSystemType systemType)
        {
            Xml = xml;
            SystemType = systemType;
        }

        public string Xml { get; }
        public PrincipalSystemType SystemType { get; }
    }
}
