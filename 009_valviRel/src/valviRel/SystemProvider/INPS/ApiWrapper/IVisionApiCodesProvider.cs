namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    /// <summary>
    /// Supplies the Vision supplier and system codes of the current environment; null when none is known.
    /// </summary>
    public interface IVisionApiCodesProvider
    {
        (string SupplierCode, string SystemCode)? GetVisionApiCodes();
    }
}
