/*
 * Collects a snapshot of machine, runtime, browser, identity and updater details into a
 * `MachineStatus` and sends it through `MachineStatusHelper`. `ReportMachineState` uses a lazily
 * built Serilog logger that writes to Application Insights and skips the report when that logger
 * is null. Each report builds a fresh status, so the values reflect the moment of the call.
 * `Dispose` touches the logger only if it was ever created.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Desktop.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using valviRel.ServiceLayer.Logging;
using valviRel.Shared.Classes;
using NetFrameworkVersionHelper = valviRel.ServiceLayer.Services.NetFrameworkVersionHelper;

namespace valviRel.ServiceLayer.Services
{
	public class MachineReportingService : IMachineReportingService, IDisposable
	{
		private readonly IIdentityProvider _identityProvider;
		private readonly ISystemCalls _systemCalls;
		private readonly ILocalPersistenceShared _localPersistence;
		private readonly IApplicationContextProvider _applicationContextProvider;
		private readonly IDefaultBrowserHelper _defaultBrowserHelper;
		private readonly IRegistryHelper _registryHelper;
		/// <summary>
		/// Built on first use, so no sink exists until a report is sent; a null value means
		/// reporting is skipped.
		/// </summary>
		private readonly Lazy<Logger> _lazyMachineLogger;
		private readonly AltatecLocationHelper _altatecLocationHelper;

		public MachineReportingService(IIdentityProvider identityProvider, IApiConstants apiConstants, ISystemCalls systemCalls, 
			ILocalPersistenceShared localPersistence, IApplicationContextProvider applicationContextProvider, IDefaultBrowserHelper defaultBrowserHelper, IRegistryHelper registryHelper)
		{
			_identityProvider = identityProvider;
			_systemCalls = systemCalls;
			_localPersistence = localPersistence;
			_applicationContextProvider = applicationContextProvider;
			_defaultBrowserHelper = defaultBrowserHelper;
			// `apiConstants` is not stored in a field; the lambda captures it and reads the
			// instrumentation key only when the logger is first created.
			_lazyMachineLogger = LazyHelper.Create(() => _CreateMachineLoggerSafe(identityProvider, apiConstants.DesktopLoggingInstrumentationKey));
			_altatecLocationHelper = new AltatecLocationHelper(_systemCalls);
			_registryHelper = registryHelper;
		}

		public void ReportMachineState(VersionPath chainVersionPath)
		{
			var lgr = _lazyMachineLogger.Value;
			if (lgr == null) return;
			SendReport(lgr, chainVersionPath);
		}

		/// <summary>
		/// Public so a caller can supply its own logger; `ReportMachineState` passes the lazy
		/// machine logger.
		/// </summary>
		public void SendReport(ILogger logger, VersionPath chainVersionPath)
		{
			var machineStatus = _CreateMachineStatus(chainVersionPath);
			MachineStatusHelper.SendMachineStatus(logger, machineStatus, "Desktop Client");
		}

		public void Dispose()
		{
		    // `IfCreatedDo` avoids creating a logger just to dispose it.
		    LazyHelper.IfCreatedDo(_lazyMachineLogger, lgr => lgr?.Dispose());
		}

        private static Logger _CreateMachineLoggerSafe(IIdentityProvider identityProvider, string appInsightsConfig)
		{
            // The sink takes Verbose level and up, and the trace converter sends each event as
            // trace telemetry; creation runs under `PerformSafe` with a context label.
            return PerformSafe.Perform(() => new LoggerConfiguration().Enrich.WithIdentity(identityProvider)
							  .WriteTo.ApplicationInsights(appInsightsConfig, new Serilog.Sinks.ApplicationInsights.TelemetryConverters.TraceTelemetryConverter(), LogEventLevel.Verbose)
							  .CreateLogger(), "Create Machine Logger");
		}

		private MachineStatus _CreateMachineStatus(VersionPath chainVersionPath)
		{
			var appContext = _applicationContextProvider.GetContext();
			var updaterClientData = UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(_systemCalls);
			var localUpdaterPath = updaterClientData.GetVersionForLocation(InstallLocation.UserLocal);
			var machineUpdaterPath = updaterClientData.GetVersionForLocation(InstallLocation.Machine);
			// Falls back to the locally persisted ids when the identity provider returns a null
			// id.
			var userPersistenceId = _identityProvider.GetUser().Id ?? _localPersistence.LoadValviRelUserId();
			var orgId = _identityProvider.GetOrganisation().ValviRelId ?? _localPersistence.LoadValviRelOrgId();
			var orgStatus = _identityProvider.GetOrganisationStatus().Status?.ToString();
			var is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
			var netVersion = NetFrameworkVersionChainHelper.GetNetFrameworkReleaseAndVersionSafe();
			// These probes run under `PerformSafe`, each with its own error label.
			var netCoreVersions = PerformSafe.Perform(() => NetCoreVersionHelper.GetNetCoreVersions(is64BitOperatingSystem), "Error getting installed .NET core versions");
			var defaultBrowser = PerformSafe.Perform(() => _defaultBrowserHelper.GetDefaultBrowser()?.ProgramId, "Error getting default web browser");
			// Falls back to an empty array so the `ToArray` call in the status never sees null.
			var installedBrowsers = PerformSafe.Perform(() => _defaultBrowserHelper.GetInstalledBrowsers().AsNullable(), "Error getting installed web browser") ?? ImmutableArray<KnownBrowsers>.Empty;

			var machineAndProcessResourceReport = _systemCalls.GetMachineAndProcessResourceReportSafe();
			var (webView2Version, webView2InstallationType) = _registryHelper.GetInstalledWebView2RuntimeVersion();
			var status = new MachineStatus
			{
				MachineIdentifier = appContext.MachineId,
				ProcessKey = ApplicationContext.ProcessKey.ToString(),
				ApplicationName = appContext.ApplicationName,
				Chain = _ToWebDTO(chainVersionPath),
				LocalUpdaterVersionPath = _ToWebDTO(localUpdaterPath),
				MachineUpdaterVersionPath = _ToWebDTO(machineUpdaterPath),
				UserPersistenceId = userPersistenceId,
				OrganisationId = orgId,
				UserApprovalStatus = orgStatus,
				MachineName = _systemCalls.MachineName,
				MachineArchitecture = is64BitOperatingSystem ? "x64" : "x86",
				NetFrameworkRelease = netVersion?.Release,
				NetFrameworkVersion = netVersion?.Version?.ToString(),
				NetCoreVersions = netCoreVersions,
				WindowsVersion = Environment.OSVersion.VersionString,
				TimeZone = PerformSafe.PerformNoLog(() => TimeZoneInfo.Local.ToString()),
				IsTerminalServer = _systemCalls.IsTerminalServer(),
				IsNetworkAvailable = _systemCalls.IsNetworkAvailable(),
                AltatecVersion = _altatecLocationHelper.GetAltatecVersion(),
				WindowsUserName = _systemCalls.CurrentWindowsUserNameSafe(),
                CanRunAsAdmin = _systemCalls.CanRunAsAdmin(),
				DefaultBrowser = defaultBrowser,
				InstalledBrowsers = installedBrowsers.ToArray(x => x.ToString()),
				MachineProcessResourceReport = machineAndProcessResourceReport,
				WebView2Runtime = webView2Version,
				IsWebView2MachineInstall = webView2InstallationType == Webview2InstallationType.Machine,
				MachineOs = _registryHelper.GetMachineOs(),
				LastBootUpTime = _systemCalls.GetMachineBootTimeSafe(),
				MicrophoneNames = _systemCalls.GetMicrophoneNames()
			};

			return status;
		}

        /// <summary>
        /// A null `versionPath` still produces a DTO, with a null `FilePath` and whatever
        /// `FromVersion` returns for null.
        /// </summary>
        private static Valvirel.Desktop.PublicDto.VersionPath _ToWebDTO(VersionPath versionPath)
		{
			return new Valvirel.Desktop.PublicDto.VersionPath
			{
				Version = valviRel.Shared.DTO.VersionDto.FromVersion(versionPath?.Version),
				FilePath = versionPath?.FilePath
			};
		}
	}
}
