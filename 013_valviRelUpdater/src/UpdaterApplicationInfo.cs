/*
 * Returns the entry assembly's version, or null if there is no entry assembly or reading its name
 * throws.
 */
using System;
using System.Reflection;

namespace valviRel.Updater;

public static class UpdaterApplicationInfo
{
    public static Version GetApplicationVersion()
    {
        try
        {
            return Assembly.GetEntryAssembly()?.GetName().Version;
        }
        catch
        {
            return null;
        }
    }
}
