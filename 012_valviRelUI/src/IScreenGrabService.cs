/*
 * Contract that returns text taken from the screen, asynchronously.
 */
using System.Threading.Tasks;

namespace valviRel.UI
{
    public interface IScreenGrabService
    {
        Task<string> GetTextFromScreen();
    }
}
