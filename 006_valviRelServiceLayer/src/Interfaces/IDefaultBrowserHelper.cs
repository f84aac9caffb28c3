/*
 * Reports the default browser and all installed browsers as KnownBrowsers values.
 */
using valviRel.Shared.Classes;
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IDefaultBrowserHelper
    {
        KnownBrowsers GetDefaultBrowser();
        ImmutableArray<KnownBrowsers> GetInstalledBrowsers();
    }
}
