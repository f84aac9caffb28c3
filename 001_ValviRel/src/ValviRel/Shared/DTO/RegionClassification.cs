/*
 * Lists the UK nations plus Unclassified and Other; England is 0.
 */
namespace valviRel.Shared.DTO
{
    public enum RegionClassification
    {
        England,
        Wales,
        Scotland,
        NorthernIreland,
        Unclassified,
        Other
    }
}
