namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// The drug provider the program registers: it holds no drug dictionary, so every lookup finds
    /// nothing (null).
    /// </summary>
    public class EmptyDrugProvider : IDrugProvider
    {
        public IDrug GetDrug(string vtm) => null;
        public IDrugPacket GetDrugPacket(string vmp) => null;
        public IBrandedDrugPacket GetBrandedDrugPacket(string amp) => null;
    }
}
