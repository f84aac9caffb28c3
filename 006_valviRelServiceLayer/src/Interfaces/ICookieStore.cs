/*
 * Saves and loads a sequence of System.Net Cookie objects for later reuse.
 */
using System.Collections.Generic;
using System.Net;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface ICookieStore
    {
        void SaveCookies(IEnumerable<Cookie> cookies);

        IEnumerable<Cookie> LoadCookies();
    }
}
