/*
 * Declares the lookup of a string app setting by key.
 */
namespace Valvirel.Library.Extensions
{
    public interface IConfigurationManagerHelper
    {
        string GetAppSetting(string key);
    }
}
