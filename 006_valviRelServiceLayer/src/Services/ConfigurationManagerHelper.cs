/*
 * Reads one appSettings value by key from the application configuration; a missing key gives null.
 */
using System.Configuration;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services
{
    public class ConfigurationManagerHelper : IConfigurationManagerHelper
    {
        public string GetAppSetting(string key) => ConfigurationManager.AppSettings[key];
    }
}
