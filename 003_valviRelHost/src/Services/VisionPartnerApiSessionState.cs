/*
 * Holds the Vision session token, which can be written but not read publicly, and adds it as the
 * x-vision-token header whenever it is set.
 */
using valviRel.ServiceLayer.Services;

namespace valviRel.Host.Services
{
    public class VisionPartnerApiSessionState : IHeaderMutator
    {
        public string SessionToken { private get; set; }

        public void EditHeaders(System.Net.Http.Headers.HttpHeaders httpHeaders)
        {
            if (SessionToken != null)
            {
                httpHeaders.Add("x-vision-token", SessionToken);
            }
        }
    }
}
