/*
 * Contract that asynchronously reports the memory usage of the webview environment.
 */
using System.Threading.Tasks;

namespace valviRel.UI.Webviews
{
    public interface IWebviewMemoryCalculator
    {
        Task<WebviewMemoryUsage> GetWebviewEnvironmentMemoryUsageInMb();
    }
}
