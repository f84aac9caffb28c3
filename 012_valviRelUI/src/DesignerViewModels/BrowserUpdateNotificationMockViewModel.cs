/*
 * Instantiates the real browser-update notification view model with two no-op callbacks, so it
 * renders without side effects.
 */
using Valvirel.Library.Extensions;
using valviRel.UI.BrowserUpdateNotification;

namespace valviRel.UI.DesignerViewModels
{
	public class BrowserUpdateNotificationMockViewModel : BrowserUpdateNotificationViewModel
	{
		public BrowserUpdateNotificationMockViewModel() : base(Actions.Empty, Actions.Empty) { }
	}
}
