/*
 * Completes at once with empty text, used where screen OCR is unavailable.
 */
using valviRel.UI;
using System.Threading.Tasks;

namespace valviRel.Host.Services
{
	public class NullScreenGrabService : IScreenGrabService
	{
		public Task<string> GetTextFromScreen()
		{
			return Task.FromResult(string.Empty);
		}
	}
}
