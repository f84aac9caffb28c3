/*
 * Process-wide static switch, false by default, that any code can set.
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
	public static class InboxWebviewTestsConfiguration
	{
		public static bool Enabled { get; set; }
	}
}
