using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.SystmOne
{
    /// <summary>
    /// Supplies the SystmOne API key of the current environment; a failed result when none is known.
    /// </summary>
    public interface ISystmOneApiKeyProvider
    {
        WrappedResult<string> GetSystmOneApiKey();
    }
}
