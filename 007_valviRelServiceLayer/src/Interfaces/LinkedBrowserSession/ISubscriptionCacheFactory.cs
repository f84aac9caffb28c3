/*
 * Declares creation of a subscription cache wrapper over a DisposeSafeSubject of outbound
 * native-to-web messages.
 */
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface ISubscriptionCacheFactory
    {
        ISubscriptionCacheWrapper Create(
            Valvirel.Library.Extensions.DisposeSafeSubject<NativeToWebMessage> subject);
    }
}
