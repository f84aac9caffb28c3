/*
 * Lets an implementation change a given HttpHeaders collection; EditHeaders returns nothing.
 */
using System.Net.Http.Headers;

namespace valviRel.ServiceLayer.Services
{
    public interface IHeaderMutator
    {
        void EditHeaders(HttpHeaders httpHeaders);
    }
}
