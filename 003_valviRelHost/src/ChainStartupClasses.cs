/*
 * Creates and holds the objects that startup needs. These are the application info read from the
 * entry assembly, the loaded settings, the composition root built from both, and the service
 * provider taken from that root. Create builds them in that order, because the composition root
 * needs the first two. Disposing this object disposes the composition root.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.Host.Properties;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using valviRel.UI;
using Valvirel.Library.Extensions;
using Serilog;


namespace valviRel.Host
{
    public class ChainStartupClasses : IChainStartupClasses, IDisposable
    {
        /// <summary>
        /// Order matters: the application info and settings must exist before the composition root
        /// is built, and the provider is taken from the finished root.
        /// </summary>
        public static ChainStartupClasses Create()
        {
            var applicationInfo = _GetApplicationInfo();
            var appSettings = AppSettingsLoader.LoadFromConfig();
            var compositionRoot = valviRel.Host.CompositionRoot.Buildup(appSettings, applicationInfo);
            return new ChainStartupClasses(
                appSettings,
                applicationInfo,
                compositionRoot,
                compositionRoot.GetServiceProvider()
            );
        }

        private ChainStartupClasses(IReadAppSettings appSettings, ApplicationInfo applicationInfo, ICompositionRoot compositionRoot, valviRel.UI.IServiceProvider serviceProvider)
        {
            AppSettings = appSettings;
            ApplicationInfo = applicationInfo;
            CompositionRoot = compositionRoot;
            ServiceProvider = serviceProvider;
        }


        public IReadAppSettings AppSettings { get; }
        public ApplicationInfo ApplicationInfo { get; }
        public ICompositionRoot CompositionRoot { get; }
        public valviRel.UI.IServiceProvider ServiceProvider { get; }


        /// <summary>
        /// Only the composition root is disposed; the other held objects are not released here.
        /// </summary>
        public void Dispose() => CompositionRoot.Dispose();


        /// <summary>
        /// Any failure is logged and gives ApplicationInfo.Empty, as does a null entry assembly,
        /// which can happen when the process was started from unmanaged code.
        /// </summary>
        private static ApplicationInfo _GetApplicationInfo()
        {
            try
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly == null) return ApplicationInfo.Empty;

                var entryAssemblyVersion = entryAssembly.GetName().Version;
                var buildTimeStamp = _GetAssemblyBuildTime(entryAssembly);
                // A null Location becomes empty, and the helper then returns null instead of
                // touching the file system.
                var fileLastAccessTime = _GetFileLastAccessTime(entryAssembly.Location ?? string.Empty);
                return new ApplicationInfo(entryAssemblyVersion, buildTimeStamp, fileLastAccessTime);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not get AppInfo");
                return ApplicationInfo.Empty;
            }
        }

        /// <summary>
        /// Uses the first BuildTimeStampAttribute found. A missing attribute or text not matching
        /// the exact invariant format (four-digit year, slashes, 24-hour time) is logged and gives
        /// null.
        /// </summary>
        private static DateTime? _GetAssemblyBuildTime(Assembly entryAssembly)
        {
            var assemblyInfo = entryAssembly.GetCustomAttributes(typeof(BuildTimeStampAttribute), false).OfType<BuildTimeStampAttribute>().ToArray();
            if (assemblyInfo.Length == 0)
            {
                Log.Error("Could not find BuildTime attribute in Host AssemblyInfo");
                return null;
            }

            const string format = "yyyy/MM/dd HH:mm:ss";
            var dateTimeResult = DateTime.TryParseExact(assemblyInfo[0].BuildTime, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime);

            if (!dateTimeResult)
            {
                Log.Error("Could not parse BuildTime");
                return null;
            }

            return dateTime;
        }

        /// <summary>
        /// Empty paths return null up front; otherwise the result of PerformSafe.Perform is
        /// returned, with a message naming the file if reading it fails.
        /// </summary>
        private static DateTime? _GetFileLastAccessTime(string filePath)
        {
            if (filePath.IsNullOrEmpty()) return null;
            return PerformSafe.Perform(
                () =>
                {
                    var fileInfo = new FileInfo(filePath ?? string.Empty);
                    // LastAccessTimeUtc is updated on directory access so won't be deterministic enough
                    // creation time doesn't work as it is copied to new installations
                    return fileInfo.LastAccessTime.AsNullable();
                },
                $"Could not get last file access time for file {filePath}"
            );
        }
    }
}
