using System;
using valviRel.Shared;

namespace valviRel.Host
{
    /// <summary>
    /// Disposing the root ends the service provider it hands out.
    /// </summary>
    public interface ICompositionRoot : IDisposable
    {
        /// <summary>
        /// Represents access to underlying Composition Root service provider.
        /// </summary>
        UI.IServiceProvider GetServiceProvider();
    }
}
