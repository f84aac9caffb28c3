namespace valviRel.ServiceLayer
{
    /// <summary>
    /// Keeps the current user's chain server cookie list, encrypted, in the registry.
    /// </summary>
    public interface IAuthHelper
    {
        bool SetChainServerCookieData(byte[] cookieData);
        byte[] GetChainServerCookieData();
        bool ClearChainServerCookieList();
    }
}
