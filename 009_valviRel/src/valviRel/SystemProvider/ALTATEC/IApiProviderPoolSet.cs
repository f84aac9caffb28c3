using valviRel.Domain;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// Fixed connections persist for clinical calls; dynamic connections are cycled for
    /// non-clinical services.
    /// </summary>
    public enum ProviderPoolType
    {
        /// <summary>
        /// Persistent connection id that should be used by all higher level clinical service apis
        /// </summary>
        FixedPool,

        /// <summary>
        /// Connection id's that are cycled. These are used by lower level non-clinical microservices
        /// </summary>
        DynamicPool,
    }

    /// <summary>
    /// Holds both pools so that both can be reset together when settings change.
    /// </summary>
    public interface IApiProviderPoolSet
    {
        IApiProviderPool FixedPool { get; }
        IApiProviderPool DynamicPool { get; }

        void ResetOnSettingsChange();
    }
}
