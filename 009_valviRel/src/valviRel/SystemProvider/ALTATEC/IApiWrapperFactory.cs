/*
 * Creates an IApiWrapper on demand; Create takes no arguments.
 */
using System.Diagnostics.CodeAnalysis;

namespace valviRel.SystemProvider.ALTATEC
{
    public interface IApiWrapperFactory
    {
        IApiWrapper Create();
    }

}
