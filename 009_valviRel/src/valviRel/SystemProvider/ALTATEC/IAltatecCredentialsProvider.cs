using valviRel.Domain;
using System.Diagnostics.CodeAnalysis;

namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// Returns null when no partner connection details are stored.
    /// </summary>
    public interface IAltatecCredentialsProvider
    {
        /// <summary>
        /// Return any stored partner connection details
        /// Visible to allow unit testing for vision system provider
        /// </summary>
        [SuppressMessage("Minor Code Smell", "S1075:URIs should not be hardcoded", Justification = "Same for Altatec vision and Altatec server")]
        (string Url, string SupplierId)? GetPartnerConnectionDetails();
    }
}
